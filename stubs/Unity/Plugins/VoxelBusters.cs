// Stand-in for the VoxelBusters native plug-ins' sharing part, written for this project. There is no device share
// sheet here: a shared view is kept (Shown) and its completion answers that the sheet was closed. WhatsApp is not
// installed on this machine.
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	public enum eShareResult { CLOSED }

	public delegate void SharingCompletion(eShareResult result);

	public class ShareSheet
	{
		public string Text;
	}

	public class WhatsAppShareComposer
	{
		public string Text;
	}

	public class Sharing
	{
		/// <summary>The views shown so far (ShareSheet or WhatsAppShareComposer), oldest first.</summary>
		public readonly List<object> Shown = new List<object>();

		public bool IsWhatsAppServiceAvailable() { return false; }

		public void ShowView(ShareSheet view, SharingCompletion onCompletion) { Show(view, onCompletion); }

		public void ShowView(WhatsAppShareComposer view, SharingCompletion onCompletion) { Show(view, onCompletion); }

		private void Show(object view, SharingCompletion onCompletion)
		{
			Shown.Add(view);
			onCompletion?.Invoke(eShareResult.CLOSED);
		}
	}

	public static class NPBinding
	{
		public static readonly Sharing Sharing = new Sharing();
	}
}
