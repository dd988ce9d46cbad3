using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TMM.Tests
{
	// The device sessions are whole devices, each with its own servers: they run one at a time.
	[CollectionDefinition("Device", DisableParallelization = true)]
	public class DeviceCollection
	{
	}

	/// <summary>
	/// Runs the README's start command (the device program) on a new device with fresh storage,
	/// types the person's commands and returns what the device printed.
	/// </summary>
	static class DeviceSession
	{
		public static string Run(params string[] commands)
		{
			var storage = Directory.CreateTempSubdirectory("device");
			var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "AndroidDevice.dll") + " 0 0")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			start.Environment["TMPDIR"] = storage.FullName;
			using var device = Process.Start(start);
			var error = device.StandardError.ReadToEndAsync();
			foreach (var command in commands)
				device.StandardInput.WriteLine(command);
			device.StandardInput.WriteLine("quit");
			var output = device.StandardOutput.ReadToEndAsync();
			var quit = device.WaitForExit(180000);
			if (!quit)
				device.Kill(true);
			Assert.True(quit, "the device did not quit");
			Assert.DoesNotContain("crash:", output.Result);
			storage.Delete(true);
			return output.Result + error.Result;
		}

		/// <summary>
		/// The screen printed by the last "screen" command.
		/// </summary>
		public static string LastScreen(string output) => output.Substring(output.LastIndexOf("> screen", StringComparison.Ordinal));
	}
}
