/*
 * Names four run states: running, paused, stopped and aborted.
 */
using System.Windows.Forms;

using Velrenor.Documents;
using Velrenor.Controls;
using Velrenor;

namespace Velrenor
{
	internal enum DebugThreadState
	{
		Running,
		Paused,
		Stopped,
		Aborted
	}
}
