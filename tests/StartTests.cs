/*
 * Drives the game through GameRunner's text commands and through Program.Main, checking the screen
 * dump written to output and the save file left behind.
 */
using System.IO;
using Xunit;

public class StartTests : TestGame
{
	[Fact]
	public void TheSceneShowsTheStartScreenAndPlayStartsTheFirstWave()
	{
		Assert.StartsWith("== screen: Start", output.ToString());
		Assert.True(runner.Command("button Canvas/HUD/StartScreen/PlayButton"));
		Assert.True(runner.Command("frames 500"));
		string shown = output.ToString();
		Assert.Contains("== screen: Game", shown);
		// The intro label must appear in the dump before the first wave label.
		Assert.True(shown.IndexOf("WaveLabel/Text: Save The Water!") < shown.IndexOf("WaveLabel/Text: Wave-1"));
		Assert.Contains("Canvas/HUD/GameScreen/WaveTimer/Time: 29", shown);
	}

	[Fact]
	public void UnknownCommandsAndBadNumbersAreReported()
	{
		// Bad commands are reported in the output and do not stop the runner.
		Assert.True(runner.Command("jump 3"));
		Assert.True(runner.Command("frames many"));
		Assert.True(runner.Command("click 10"));
		Assert.True(runner.Command("button Canvas/Nowhere"));
		// Command returns false only for quit, which ends the loop.
		Assert.False(runner.Command("quit"));
		string shown = output.ToString();
		Assert.Contains("error: unknown command: jump", shown);
		Assert.Contains("error: bad number: many in: frames many", shown);
		Assert.Contains("error: missing arguments in: click 10", shown);
		Assert.Contains("error: no active button Canvas/Nowhere", shown);
	}

	[Fact]
	public void TheEndOfTheInputQuitsAndSavesLikeQuit()
	{
		string input = Path.Combine(DataPath, "input.txt");
		File.WriteAllText(input, "frames 30\nbutton Canvas/HUD/StartScreen/PlayButton\nframes 60\n");
		// Running out of input lines ends the run the way quit does, which writes the save.
		Program.Main(new[] { "--data", DataPath, input });
		Assert.True(File.Exists(Path.Combine(DataPath, "savegame.dat")));
	}
}
