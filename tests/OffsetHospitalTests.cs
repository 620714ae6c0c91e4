/*
 * Tests that drive the installer's Program.Main in-process and check its exit codes, console text
 * and JSON reports, plus Mod's per-frame hand-off to its Director. Run swaps the console writers
 * around each call to capture what Main prints. GameFolder builds a disposable game layout for
 * each test, and each test deletes it afterwards.
 */
using System.Text.Json;
using OffsetHospital.Installer;
using Xunit;

namespace OffsetHospital.Tests
{
    // One class, so the tests that swap Console.Out/Console.Error and touch Mod's static state never
    // run at the same time.
    public sealed class OffsetHospitalTests
    {
        /// <summary>
        /// Location of the assembly that defines Mod, passed to the installer as the companion dll.
        /// </summary>
        static readonly string CompanionPath = typeof(Mod).Assembly.Location;
        /// <summary>
        /// Location of the assembly defining TH20.App, copied into each test game folder as
        /// Assembly-CSharp.dll.
        /// </summary>
        static readonly string GameAssemblyPath = typeof(TH20.App).Assembly.Location;

        /// <summary>
        /// Returns Main's exit code with everything it wrote to Out and Error; restoring the
        /// writers in finally keeps a throwing Main from leaving later tests writing into these
        /// StringWriters.
        /// </summary>
        static (int Code, string Out, string Error) Run(params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            var savedOut = Console.Out;
            var savedError = Console.Error;
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                return (Program.Main(args), output.ToString(), error.ToString());
            }
            finally
            {
                Console.SetOut(savedOut);
                Console.SetError(savedError);
            }
        }

        // A game folder holding the stand-in Assembly-CSharp.dll where the game keeps its own.
        static string GameFolder()
        {
            // The "N" GUID format gives 32 hex digits with no hyphens, so every call gets a fresh
            // folder that no other run shares.
            string game = Path.Combine(Path.GetTempPath(), "offset-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(game, "TPH_Data", "Managed"));
            File.Copy(GameAssemblyPath, Path.Combine(game, "TPH_Data", "Managed", "Assembly-CSharp.dll"));
            return game;
        }

        [Fact]
        public void SelfTestPasses()
        {
            var result = Run("self-test");
            Assert.Equal(0, result.Code);
        }

        [Fact]
        public void MetadataListsTheCompanionInterfaceAndRefusesAnotherAssembly()
        {
            // The report is expected to hold a Types array whose entries carry a Name and a Fields
            // array.
            var result = Run("metadata", "--companion", CompanionPath);
            Assert.Equal(0, result.Code);
            var types = JsonDocument.Parse(result.Out).RootElement.GetProperty("Types").EnumerateArray()
                .ToDictionary(t => t.GetProperty("Name").GetString()!, t => t.GetProperty("Fields").EnumerateArray().ToArray());
            // Mod must expose exactly one field, Director, and it must be static and readonly.
            var director = Assert.Single(types["Mod"]);
            Assert.Equal("Director", director.GetProperty("Name").GetString());
            Assert.True(director.GetProperty("IsStatic").GetBoolean() && director.GetProperty("IsInitOnly").GetBoolean());
            // Field order matters here: Error first, then App.
            Assert.Equal(new[] { "Error", "App" }, types["Director"].Select(f => f.GetProperty("Name").GetString()));

            // The game's own assembly given as companion must be refused with exit code 1.
            var refused = Run("metadata", "--companion", GameAssemblyPath);
            Assert.Equal(1, refused.Code);
            Assert.StartsWith("Refused:", refused.Error);
        }

        [Fact]
        public void InspectReportsAnUnknownGameAndRefusesAFolderWithoutOne()
        {
            string game = GameFolder();
            try
            {
                var result = Run("inspect", "--game", game);
                Assert.Equal(0, result.Code);
                var report = JsonDocument.Parse(result.Out).RootElement;
                // The copied assembly does not match the expected original game assembly, so no
                // install state is reported.
                Assert.False(report.GetProperty("OriginalMatched").GetBoolean());
                Assert.Equal(JsonValueKind.Null, report.GetProperty("State").ValueKind);

                // With the assembly gone the folder no longer counts as a game, and inspect fails.
                File.Delete(Path.Combine(game, "TPH_Data", "Managed", "Assembly-CSharp.dll"));
                Assert.Equal(1, Run("inspect", "--game", game).Code);
            }
            finally
            {
                Directory.Delete(game, true);
            }
        }

        [Fact]
        public void InstallRefusesAnUnsupportedGameAndAMalformedHash()
        {
            string game = GameFolder();
            try
            {
                // A correct hash, so the only reason left for refusal is the unsupported game
                // assembly.
                string hash = Program.Hash(File.ReadAllBytes(CompanionPath));
                var result = Run("install", "--game", game, "--companion", CompanionPath, "--companion-sha256", hash, "--dry-run");
                Assert.Equal(1, result.Code);
                Assert.StartsWith("Refused: Unsupported or modified game assembly", result.Error);
                // Even a refused dry run must leave the folder holding nothing but the game
                // assembly.
                Assert.Equal(new[] { "Assembly-CSharp.dll" }, Directory.GetFiles(game, "*", SearchOption.AllDirectories).Select(Path.GetFileName));

                // Dropping the first character leaves 63 hex digits, which must trip the length
                // check.
                var malformed = Run("install", "--game", game, "--companion", CompanionPath, "--companion-sha256", hash.Substring(1), "--dry-run");
                Assert.Equal(1, malformed.Code);
                Assert.Contains("64 hexadecimal characters", malformed.Error);
            }
            finally
            {
                Directory.Delete(game, true);
            }
        }

        [Fact]
        public void UninstallRefusesWithoutAManifest()
        {
            string game = GameFolder();
            try
            {
                var result = Run("uninstall", "--game", game);
                Assert.Equal(1, result.Code);
                Assert.Contains("No installation manifest", result.Error);
            }
            finally
            {
                Directory.Delete(game, true);
            }
        }

        [Fact]
        public void ArgumentsArePrintedOrRefused()
        {
            // With no arguments the usage text is printed and the exit code is 0.
            var usage = Run();
            Assert.Equal(0, usage.Code);
            Assert.Contains("self-test", usage.Out);
            // In turn: an unknown command, a misspelt option, a repeated option, an option without
            // a value and an empty value.
            foreach (var args in new[]
            {
                new[] { "repair" },
                new[] { "inspect", "--gmae", "x" },
                new[] { "inspect", "--game", "x", "--game", "y" },
                new[] { "inspect", "--game" },
                new[] { "inspect", "--game", "" },
            })
            {
                var refused = Run(args);
                Assert.Equal(1, refused.Code);
                Assert.StartsWith("Refused:", refused.Error);
            }
        }

        [Fact]
        public void ModHandsTheAppToTheDirectorUntilShutdown()
        {
            var app = new TH20.App();
            Mod.Tick(app);
            Assert.Same(app, Mod.Director.App);
            Assert.Equal(0, Mod.Director.Error);

            // After Shutdown, further Ticks must not hand the App to the Director again, and a
            // second Shutdown must not fail.
            Mod.Shutdown();
            Assert.Null(Mod.Director.App);
            Mod.Tick(app);
            Assert.Null(Mod.Director.App);
            Mod.Shutdown();
            Assert.Null(Mod.Director.App);
        }
    }
}
