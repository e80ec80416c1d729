using System.Reflection;
using System.Runtime.InteropServices;

// The title names the game's save container (Globals.GameName).
[assembly: AssemblyTitle("Game")]
[assembly: AssemblyProduct("Game")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
