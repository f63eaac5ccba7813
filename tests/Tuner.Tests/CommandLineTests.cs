using System;

using Xunit;

namespace Tuner.Tests {
	public class CommandLineTests {
		const String USAGE = "Usage:  Tuner {options} [command] {arguments}";

		[Fact]
		public void NoArgumentsShowsUsage() {
			var output = new Run().Tuner("");

			Assert.StartsWith("Tuner v1.0", output);
			Assert.Contains(USAGE, output);
			Assert.DoesNotContain("E:  ", output);
		}

		[Theory]
		[InlineData("E:  Invalid option.", "/x", "show", "tracks")]
		[InlineData("E:  Invalid command.", "/q", "list")]
		[InlineData("E:  Command requires a single argument.", "show")]
		[InlineData("E:  Command requires two arguments.", "replace", "a")]
		[InlineData("E:  Command requires an indicator and at least one ID.", "delete", "track")]
		[InlineData("E:  Command requires at least one filename or wildcard.", "add")]
		[InlineData("E:  Command takes no arguments.", "stop", "1")]
		[InlineData("E:  Invalid command.", "show", "albums")]
		[InlineData("E:  Invalid argument.", "delete", "album", "1")]
		public void BadCommandLineShowsErrorAndUsage(String error, params String[] args) {
			var output = new Run().Tuner("", args);

			Assert.StartsWith(error + "\n", output);
			Assert.Contains(USAGE, output);
			Assert.DoesNotContain("Creating iTunesApp object", output);
		}
	}
}
