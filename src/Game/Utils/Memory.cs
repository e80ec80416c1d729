namespace Game.Utils
{
	/// <summary>
	/// This class provides some facility methods related to memory management.
	/// </summary>
	public static class Memory
	{
		#region Public methods
		/// <summary>
		/// This function guarantees that all the resources used by the current CLR
		/// <para>process that can (eventually) be released are actually released.</para>
		/// </summary>
		public static void DoGarbageCollection()
		{
			//Queue up everything that needs to be collected.
			System.GC.WaitForPendingFinalizers();

			//Cleanup everything.
			System.GC.Collect();

			//Queue up everything that needs to be collected.
			System.GC.WaitForPendingFinalizers();

			//Collect what the finalizers released.
			System.GC.Collect();
		}
		#endregion Public methods
	}
}
