/*
 * Subclasses the Unity player's Win32 window after the first scene loads so its client area stays
 * at 16:9. Install removes the maximize box, swaps in Hook as the window procedure and keeps the
 * previous procedure in _original. Hook reshapes the drag rectangle through Constrain on
 * WM_SIZING, drops title-bar double-clicks, and passes every other message, including the adjusted
 * WM_SIZING, to the saved procedure. Uninstall puts the saved procedure back on WM_CLOSE or
 * application quit, and a zero _original marks the hook as not installed.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Bralara.SubmissionDemo
{
    // The resizable player window gets its edges snapped to 16:9 while it is resized.
    public static class WindowAspectLock
    {
        /// <summary>
        /// Width over height, about 1.778; for example, Install turns a 1280x800 windowed start
        /// (1.6) into 1280 by round(1280 / 1.778) = 720.
        /// </summary>
        private const float Aspect = 16f / 9f;
        private const int GWL_STYLE = -16;
        private const int GWLP_WNDPROC = -4;
        private const long WS_MAXIMIZEBOX = 0x00010000L;
        private const uint WM_SIZING = 0x0214;
        private const uint WM_NCLBUTTONDBLCLK = 0x00A3;
        private const uint WM_CLOSE = 0x0010;
        /// <summary>
        /// Edges without their own case in Constrain, such as right, fall to its default branch,
        /// which anchors the top-left corner.
        /// </summary>
        private const int WMSZ_LEFT = 1, WMSZ_RIGHT = 2, WMSZ_TOP = 3, WMSZ_TOPLEFT = 4, WMSZ_TOPRIGHT = 5, WMSZ_BOTTOM = 6, WMSZ_BOTTOMLEFT = 7;
        private const uint SWP_FRAMECHANGED = 0x0020, SWP_NOMOVE = 0x0002, SWP_NOSIZE = 0x0001, SWP_NOZORDER = 0x0004;

        [StructLayout(LayoutKind.Sequential)] private struct RECT { public int left, top, right, bottom; }
        private delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private static WndProc _hook;
        /// <summary>
        /// Non-zero only while the hook is active; it is the procedure Hook forwards to and
        /// Uninstall restores.
        /// </summary>
        private static IntPtr _original;
        /// <summary>
        /// Kept because Uninstall, when run from Application.quitting, has no window handle of its
        /// own.
        /// </summary>
        private static IntPtr _window;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Install()
        {
            if (_original != IntPtr.Zero) return;
            // The player window may not be active at load, so the process main window is the
            // fallback.
            var w = GetActiveWindow();
            if (w == IntPtr.Zero) w = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (w == IntPtr.Zero) { Debug.LogWarning("WindowAspectLock: player window not found."); return; }

            // Removing the maximize box keeps the window from being maximized out of aspect.
            long style = GetWindowLongPtr(w, GWL_STYLE).ToInt64() & ~WS_MAXIMIZEBOX;
            SetWindowLongPtr(w, GWL_STYLE, new IntPtr(style));
            // Style bits only take effect on the frame after SWP_FRAMECHANGED; the other flags
            // leave position, size and z-order untouched.
            SetWindowPos(w, IntPtr.Zero, 0, 0, 0, 0, SWP_FRAMECHANGED | SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER);

            _hook = Hook; // keep the delegate alive for the unmanaged pointer
            _window = w;
            // The return value is the previous procedure, needed for chaining and restoring.
            _original = SetWindowLongPtr(w, GWLP_WNDPROC, Marshal.GetFunctionPointerForDelegate(_hook));
            Application.quitting += Uninstall;

            // The starting window size never goes through WM_SIZING, so the aspect is enforced on the resolution once.
            if (Screen.fullScreenMode == FullScreenMode.Windowed
                && Mathf.Abs((float)Screen.width / Screen.height - Aspect) > 0.01f)
                Screen.SetResolution(Screen.width, Mathf.RoundToInt(Screen.width / Aspect), FullScreenMode.Windowed);
        }

        private static IntPtr Hook(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            // Read first because WM_CLOSE zeroes _original below, and the close message must still
            // reach the old procedure.
            var original = _original;
            // The rectangle is rewritten in place before the original procedure sees it.
            if (msg == WM_SIZING) Constrain(hWnd, wParam.ToInt32(), lParam);
            // Returning without forwarding means the default maximize/restore toggle never runs.
            if (msg == WM_NCLBUTTONDBLCLK) return IntPtr.Zero; // swallow title-bar double-click

            // Restore the original window procedure before the window goes away.
            if (msg == WM_CLOSE) Uninstall();
            return CallWindowProc(original, hWnd, msg, wParam, lParam);
        }

        private static void Uninstall()
        {
            if (_original == IntPtr.Zero) return;
            SetWindowLongPtr(_window, GWLP_WNDPROC, _original);
            _original = IntPtr.Zero;
        }

        // WM_SIZING gives the drag rectangle plus the edge being dragged; adjust the opposite edge so the rectangle keeps aspect.
        private static void Constrain(IntPtr hWnd, int edge, IntPtr rectPtr)
        {
            var drag = Marshal.PtrToStructure<RECT>(rectPtr);
            GetWindowRect(hWnd, out var win);
            GetClientRect(hWnd, out var client);
            // Client rect starts at 0,0, so right and bottom are the client size; frame minus
            // client gives the border.
            int borderW = (win.right - win.left) - client.right;
            int borderH = (win.bottom - win.top) - client.bottom;

            int contentW = drag.right - drag.left - borderW;
            int contentH = drag.bottom - drag.top - borderH;
            // Top or bottom drags change height, so width follows; every other edge, corners
            // included, derives height from width, e.g. content width 1600 gives 900.
            if (edge == WMSZ_TOP || edge == WMSZ_BOTTOM) contentW = Mathf.RoundToInt(contentH * Aspect);
            else contentH = Mathf.RoundToInt(contentW / Aspect);

            int newW = contentW + borderW, newH = contentH + borderH;
            // Anchor whichever edge is opposite the one being dragged.
            switch (edge)
            {
                // Left drags keep the right and top edges fixed.
                case WMSZ_LEFT: case WMSZ_BOTTOMLEFT: drag.left = drag.right - newW; drag.bottom = drag.top + newH; break;
                // The bottom-right corner stays put.
                case WMSZ_TOPLEFT: drag.left = drag.right - newW; drag.top = drag.bottom - newH; break;
                // Left and bottom edges stay fixed.
                case WMSZ_TOP: case WMSZ_TOPRIGHT: drag.right = drag.left + newW; drag.top = drag.bottom - newH; break;
                // Right, bottom and bottom-right drags keep the top-left corner.
                default: drag.right = drag.left + newW; drag.bottom = drag.top + newH; break;
            }
            // RECT holds no owned memory, so there is nothing old to free.
            Marshal.StructureToPtr(drag, rectPtr, false);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "CallWindowProcW")]
        private static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT r);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT r);
    }
}
