/*
 * Names fifteen sequence steps valued 1 to 15, so the default value 0 has no member.
 */
using System.Windows;

namespace App.Imaging
{
	internal enum SequenceStep
	{
		Step1 = 1,
		Step2,
		Step3,
		Step4,
		Step5,
		Step6,
		Step7,
		Step8,
		Step9,
		Step10,
		Step11,
		Step12,
		Step13,
		Step14,
		Step15
	}
}
