/*
 * Defines the enum of portrait identifiers that a value can select.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Bralara.SubmissionDemo.Exploration {
	public enum PortraitKey {
		/// <summary>
		/// Zero, so default and uninitialized fields read as None.
		/// </summary>
		None,
		BoyA,
		BoyF,
		BoyFHakobito
	}
}
