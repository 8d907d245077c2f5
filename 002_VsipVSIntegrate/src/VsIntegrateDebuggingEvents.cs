using Microsoft.VisualStudio.Shell.Interop;

namespace Vsip.VSIntegrate
{
	internal class VsIntegrateDebuggingEvents : IVsDebuggerEvents
	{
		public bool m_bIsDebugging;
		/// <summary>
		/// Only design and break modes change the flag; run mode leaves it as it was, so the flag
		/// is cleared at design and set at break.
		/// </summary>
		public int OnModeChange(DBGMODE dbgmodeNew)
		{
			if (dbgmodeNew == DBGMODE.DBGMODE_Design)
			{
				m_bIsDebugging = false;
			}
			else if (dbgmodeNew == DBGMODE.DBGMODE_Break)
			{
				m_bIsDebugging = true;
			}
			// The mode value is returned as the HRESULT; design mode is 0, which equals S_OK.
			return ((int)dbgmodeNew);
		}
	}
}
