// Stand-in for Mono.Android: manifest attributes in Android.App - the device host finds activities and services by them.
using System;

namespace Android.App
{
	/// <summary>
	/// Carries only a few of the properties that Mono.Android's ActivityAttribute has, such as
	/// LaunchMode.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public string RoundIcon { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
		public string[] Categories { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
		public string RoundIcon { get; set; }
		public bool Exported { get; set; }
		public bool Enabled { get; set; }
	}
}
