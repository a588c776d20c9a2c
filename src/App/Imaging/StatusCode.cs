/*
 * Lists status values: Invalid is -1, None is 0 and the default, and Archived is 8.
 */
using System.Windows;

namespace App.Imaging
{
	public enum StatusCode
	{
		Invalid = -1,
		None,
		Pending,
		Active,
		Paused,
		Suspended,
		Completed,
		Failed,
		Cancelled,
		Archived
	}
}
