using Microsoft.VisualStudio.Shell.Interop;

namespace Vsip.VSIntegrate
{
	internal class VsIntegrateDebuggingEvents : IVsDebuggerEvents
	{
		public bool m_bIsDebugging;
		/// <summary>
		/// Design mode clears the flag; run and break modes set it.
		/// </summary>
		public int OnModeChange(DBGMODE dbgmodeNew)
		{
			if (dbgmodeNew == DBGMODE.DBGMODE_Design)
			{
				m_bIsDebugging = false;
			}
			else
			{
				m_bIsDebugging = true;
			}
			// The mode value is returned as the HRESULT; design mode is 0, which equals S_OK.
			return ((int)dbgmodeNew);
		}
	}
}
