/*
 * Base class for callback receivers. Each public method matches one callback delegate's signature
 * and forwards to a protected abstract handler, so subclasses implement only the On methods.
 * Deriving from MarshalByRefObject lets remoting callers reach the sink by reference.
 */
using System;

namespace NORREMEX.ExtraBackup.Common
{
	public abstract class NotifyCallbackSink : MarshalByRefObject
	{
		protected abstract void OnNotifyCallback(NotifyInfo NI);
		protected abstract void OnOverwriteCallback(OverwriteRequest request);
		protected abstract void OnNotFoundCallback(NotFoundRequest request);
		protected abstract void OnFTPPasswordCallback(string ftpAddress);
		protected abstract void OnAboutCallback();


		public void NotifyCallback(NotifyInfo NI)
		{
			OnNotifyCallback(NI);
		}

		/// <summary>
		/// Returning null gives the remoting lease no expiry, so the sink is not disconnected when
		/// a lease times out.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
		public void OverwriteCallback(OverwriteRequest request)
		{
			OnOverwriteCallback(request);
		}

		public void NotFoundCallback(NotFoundRequest request)
		{
			OnNotFoundCallback(request);
		}

		public void FtpPasswordCallback(string ftpAddress)
		{
			OnFTPPasswordCallback(ftpAddress);
		}

		public void AboutCallback()
		{
			OnAboutCallback();
		}
	}
}
