// Stand-in for the Windows Media Player ActiveX control (AxWMPLib.AxWindowsMediaPlayer), which is
// not on these machines and which Mono's AxHost cannot host. A plain control with the members that
// FormStations sets; it plays nothing.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxWMPLib
{
	internal class AxWindowsMediaPlayer : Control, ISupportInitialize
	{
		public AxHost.State OcxState { get; set; }

		public void BeginInit() { }

		public void EndInit() { }
	}
}
