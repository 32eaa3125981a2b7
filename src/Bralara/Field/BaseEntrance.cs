using UnityEngine;

namespace Bralara.Field
{
    /// <summary>拠点の入口。拠点へ戻るときは、この位置に出る。</summary>
    public class BaseEntrance : MonoBehaviour
    {
    }
}
