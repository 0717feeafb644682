namespace Dazzle.Launcher
{
	/// <summary>
	/// The progress of a launch as the user sees it: Cancelled once the user cancels (Ctrl+C).
	/// </summary>
	public class LaunchProgressUI
	{
		/// <summary>
		/// Volatile because the Ctrl+C handler sets it on another thread while the launch and wait
		/// loops read it.
		/// </summary>
		public volatile bool Cancelled;
	}
}
