/*
 * Self-checks for the installer that build small assemblies in memory with Mono.Cecil and run the
 * installer's patching, restore, publication and token-mapping routines against them, never
 * against game files. Run builds a game-side and a companion fixture, patches them, and inspects
 * the rewritten IL of Update and OnApplicationQuit. It then feeds in altered copies that Patch
 * must refuse, and calls the file-based restore, publication and TypeDef token tests in that
 * order. Temporary files and directories live under the system temp path and are removed in
 * finally blocks. Check, Throws and ThrowsIo all count passes in one shared counter, and any
 * failure ends the run with an InvalidOperationException.
 */
using System.Buffers.Binary;
using Mono.Cecil;
using Mono.Cecil.Cil;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography;
using ModuleDefinition = Mono.Cecil.ModuleDefinition;
using TypeDefinition = Mono.Cecil.TypeDefinition;
using MethodDefinition = Mono.Cecil.MethodDefinition;
using FieldDefinition = Mono.Cecil.FieldDefinition;

namespace OffsetHospital.Installer;

/// <summary>Zero-dependency tests over synthetic metadata fixtures only.</summary>
internal static class SelfTests
{
    /// <summary>
    /// Count of passed checks, printed at the end of Run; nothing shown resets it, so a second Run
    /// in the same process keeps counting from the previous total.
    /// </summary>
    static int assertions;
    internal static void Run()
    {
        // false builds the game-side module with MainScript; true builds the companion module with
        // OffsetHospital.Mod.
        var original = Fixture(false);
        var companion = Fixture(true);
        var patched = Program.Patch(original, companion, out var patchedMvid, out var companionMvid);
        using (var after = ModuleDefinition.ReadModule(new MemoryStream(patched)))
        {
            // The fixture's Update is a lone Ret, so four instructions means exactly three were
            // inserted ahead of the existing return.
            var updateBody = after.GetType("TH20.MainScript").Methods.Single(m => m.Name == "Update").Body.Instructions;
            Check(updateBody.Count == 4, "Update keeps its original return after three hook instructions");
            Check(updateBody[0].OpCode == OpCodes.Ldarg_0 && updateBody[1].OpCode == OpCodes.Ldfld &&
                updateBody[2].OpCode == OpCodes.Call && updateBody[3].OpCode == OpCodes.Ret,
                "hook runs on the original update call");
            // ldarg.0 then ldfld push MainScript._app, which becomes the single App argument of
            // the static Tick call.
            Check(((MethodReference)updateBody[2].Operand).FullName == "System.Void OffsetHospital.Mod::Tick(TH20.App)", "exact typed entry point");
            var quitBody = after.GetType("TH20.MainScript").Methods.Single(m => m.Name == "OnApplicationQuit").Body.Instructions;
            // FindIndex yields -1 when no Shutdown call exists, and the check below rejects that
            // as well as an insertion at index 0.
            var shutdownIndex = quitBody.ToList().FindIndex(instruction =>
                instruction.OpCode == OpCodes.Call && instruction.Operand is MethodReference method &&
                method.FullName == "System.Void OffsetHospital.Mod::Shutdown()");
            Check(shutdownIndex > 0 && quitBody[0].OpCode == OpCodes.Ldarg_0,
                "shutdown is not inserted at unguarded quit entry");
            // Shutdown must sit between the ldfld that loads the App and the callvirt to Destroy;
            // it takes no arguments, so the App reference stays on the stack for Destroy to
            // consume.
            Check(quitBody[shutdownIndex - 1].OpCode == OpCodes.Ldfld &&
                quitBody[shutdownIndex + 1].OpCode == OpCodes.Callvirt &&
                ((MethodReference)quitBody[shutdownIndex + 1].Operand).FullName == "System.Void TH20.MustCallDestroy::Destroy()",
                "no-argument shutdown preserves the App receiver before native virtual destruction");
            // The fixture has exactly two brfalse.s guards, the null check on _app and the
            // ShouldQuitNow result, and both must still jump to the final Ret and skip the
            // inserted call.
            var exits = quitBody.Take(shutdownIndex).Where(instruction => instruction.OpCode == OpCodes.Brfalse_S).ToArray();
            Check(exits.Length == 2 && exits.All(instruction => instruction.Operand == quitBody.Last()),
                "null and denied-quit branches bypass both shutdown and destroy");
            Check(quitBody.Take(shutdownIndex).Any(instruction =>
                instruction.Operand is MethodReference method &&
                method.FullName == "System.Boolean TH20.App::ShouldQuitNow()"), "native quit decision executes before shutdown");
            // The patched module gets a new MVID, distinct from the unpatched one, and the patch
            // reports it back through patchedMvid.
            Check(after.Mvid == patchedMvid && patchedMvid != Program.OriginalMvid, "patched MVID is written");
            // The companion fixture is built with this fixed MVID, so Patch must report the
            // companion's identity without changing it.
            Check(companionMvid == new Guid("72626145-036e-4ab2-97c0-cfa23829d1b1"), "companion identity retained");
        }

        // Patching the same inputs a second time must give the same MVID and byte-identical
        // output, so the patched MVID cannot come from random generation.
        var repeat = Program.Patch(original, companion, out var repeatMvid, out _);
        Check(repeatMvid == patchedMvid && Program.Hash(patched) == Program.Hash(repeat), "identical package produces identical patch bytes");
        // Throws counts only an InvalidOperationException, so Patch must refuse a patched game
        // module with that type; any other exception escapes and ends Run.
        Throws(() => Program.Patch(patched, companion, out _, out _), "double patch refused");
        // The game fixture used as a companion has no OffsetHospital.Mod type, so Patch has no
        // Tick or Shutdown to bind to.
        Throws(() => Program.Patch(original, original, out _, out _), "wrong companion refused");

        // Each of the following blocks reloads a clean fixture, changes one thing, writes it back
        // to bytes and expects Patch to refuse the result.
        using (var module = ModuleDefinition.ReadModule(new MemoryStream(companion)))
        {
            module.GetType("OffsetHospital.Mod").Methods.Single(m => m.Name == "Tick").IsPublic = false;
            using var bytes = new MemoryStream(); module.Write(bytes);
            Throws(() => Program.Patch(original, bytes.ToArray(), out _, out _), "nonpublic tick refused");
        }
        using (var module = ModuleDefinition.ReadModule(new MemoryStream(companion)))
        {
            module.GetType("OffsetHospital.Mod").Methods.Single(m => m.Name == "Shutdown").IsPublic = false;
            using var bytes = new MemoryStream(); module.Write(bytes);
            Throws(() => Program.Patch(original, bytes.ToArray(), out _, out _), "nonpublic shutdown refused");
        }
        using (var module = ModuleDefinition.ReadModule(new MemoryStream(original)))
        {
            var type = module.GetType("TH20.MainScript");
            // Removing OnApplicationQuit leaves no place to insert Shutdown.
            type.Methods.Remove(type.Methods.Single(m => m.Name == "OnApplicationQuit"));
            using var bytes = new MemoryStream(); module.Write(bytes);
            Throws(() => Program.Patch(bytes.ToArray(), companion, out _, out _), "missing native quit method refused");
        }
        using (var module = ModuleDefinition.ReadModule(new MemoryStream(original)))
        {
            var quit = module.GetType("TH20.MainScript").Methods.Single(m => m.Name == "OnApplicationQuit");
            // The fixture's quit method has exactly one call named Destroy, so Single finds it;
            // removing it leaves the ldarg.0/ldfld pair with nothing to consume the value.
            var destroy = quit.Body.Instructions.Single(i => i.Operand is MethodReference m && m.Name == "Destroy");
            quit.Body.Instructions.Remove(destroy);
            using var bytes = new MemoryStream(); module.Write(bytes);
            Throws(() => Program.Patch(bytes.ToArray(), companion, out _, out _), "missing App.Destroy call refused");
        }
        using (var module = ModuleDefinition.ReadModule(new MemoryStream(original)))
        {
            var quit = module.GetType("TH20.MainScript").Methods.Single(m => m.Name == "OnApplicationQuit");
            var destroy = quit.Body.Instructions.Single(i => i.Operand is MethodReference m && m.Name == "Destroy");
            // Count - 1 is the index of the final Ret, so this ldarg.0/ldfld/callvirt triple lands
            // just before it and both guard branches still target that Ret; two Destroy calls
            // leave Patch no single insertion point.
            quit.Body.Instructions.Insert(quit.Body.Instructions.Count - 1, Instruction.Create(OpCodes.Ldarg_0));
            quit.Body.Instructions.Insert(quit.Body.Instructions.Count - 1,
                Instruction.Create(OpCodes.Ldfld, module.GetType("TH20.MainScript").Fields.Single()));
            quit.Body.Instructions.Insert(quit.Body.Instructions.Count - 1,
                Instruction.Create(OpCodes.Callvirt, (MethodReference)destroy.Operand));
            using var bytes = new MemoryStream(); module.Write(bytes);
            Throws(() => Program.Patch(bytes.ToArray(), companion, out _, out _), "ambiguous App.Destroy calls refused");
        }

        // A random N-format Guid suffix keeps parallel or repeated runs from sharing the temp
        // file.
        var temporary = Path.Combine(Path.GetTempPath(), "offset-installer-test-" + Guid.NewGuid().ToString("N"));
        try
        {
            File.WriteAllBytes(temporary, [1, 2, 3]);
            // The limit is inclusive: a 3-byte file passes with limit 3 and is refused with limit
            // 2.
            Check(Program.ReadBounded(temporary, 3).Length == 3, "bounded read accepts exact limit");
            Throws(() => Program.ReadBounded(temporary, 2), "oversized file refused");
        }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
        RestoreTests();
        PublicationTests();
        TypeTokenTests();
        Console.WriteLine($"Passed {assertions} installer assertions. Synthetic assemblies only; no game files changed.");
    }

    /// <summary>
    /// Builds a fake game root and state directory, then runs Restore against each tampered file in
    /// turn before a successful restore. Each refusal must leave the other files in place.
    /// </summary>
    static void RestoreTests()
    {
        var directory = Path.Combine(Path.GetTempPath(), "offset-installer-fixture-" + Guid.NewGuid().ToString("N"));
        var files = new Program.InstallationPaths(Path.Combine(directory, "game"), Path.Combine(directory, "state"));
        var original = new byte[] { 1, 2, 3 }; var patched = new byte[] { 4, 5, 6 }; var companion = new byte[] { 7, 8, 9 };
        // The hashes stored in the state are the only reference values Restore can compare the
        // assembly, backup and companion bytes against.
        var state = new Program.InstallState(1, "1.1.0", "prepared", files.Game,
            Program.Hash(original), Program.Hash(patched), Program.Hash(companion), Guid.Empty, Guid.Empty, Guid.Empty);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(files.Assembly)!); Directory.CreateDirectory(files.StateDirectory);
            File.WriteAllBytes(files.Assembly, patched); File.WriteAllBytes(files.Backup, original);
            File.WriteAllBytes(files.Companion, companion); File.WriteAllText(files.Manifest, "fixture");
            // Overwriting the freshly written patched bytes makes the game assembly match neither
            // recorded hash.
            File.WriteAllBytes(files.Assembly, [99]);
            Throws(() => Program.Restore(files, state, true), "foreign game change blocks restore");
            Check(File.Exists(files.Companion) && File.Exists(files.Manifest), "refusal preserves companion and receipt");
            // Puts the patched assembly back so that only the companion is foreign in this step.
            File.WriteAllBytes(files.Assembly, patched); File.WriteAllBytes(files.Companion, [99]);
            Throws(() => Program.Restore(files, state, true), "foreign companion blocks restore");
            Check(Program.Hash(File.ReadAllBytes(files.Assembly)) == state.PatchedSha256, "companion refusal preserves game");
            // Companion restored and backup corrupted, so the only mismatch is the backup against
            // OriginalSha256.
            File.WriteAllBytes(files.Companion, companion); File.WriteAllBytes(files.Backup, [99]);
            Throws(() => Program.Restore(files, state, true), "damaged backup blocks restore");
            File.WriteAllBytes(files.Backup, original);
            // With all three files matching their recorded hashes, Restore must put the original
            // bytes back over the assembly.
            Program.Restore(files, state, true);
            Check(Program.Hash(File.ReadAllBytes(files.Assembly)) == state.OriginalSha256, "atomic restore returns original bytes");
            Check(!File.Exists(files.Companion) && !File.Exists(files.Manifest) && File.Exists(files.Backup), "uninstall removes owned files and retains original backup");
            // The assembly now already holds the original bytes, so this second Restore covers a
            // receipt left behind when the game was never changed.
            File.WriteAllText(files.Manifest, "prepared-fixture");
            Program.Restore(files, state, true);
            Check(!File.Exists(files.Manifest), "prepared receipt with unchanged game can be recovered");
            File.WriteAllBytes(files.Companion, [99]); File.WriteAllText(files.Manifest, "owned-prepared-fixture");
            // Passing false, which the checks below call a same-transaction rollback, must remove
            // the receipt but leave the companion's bytes alone.
            Program.Restore(files, state, false);
            Check(File.ReadAllBytes(files.Companion).SequenceEqual(new byte[] { 99 }), "same-transaction rollback preserves a companion it did not publish");
            Check(!File.Exists(files.Manifest), "same-transaction rollback removes its own prepared receipt");
        }
        finally { if (Directory.Exists(directory)) Directory.Delete(directory, true); }
    }

    /// <summary>
    /// Runs the same sequence for the companion file name and the backup file name in one temp
    /// directory. The sequence is a staging write that fails partway, a retry, then a refused
    /// overwrite, and each step must leave no *.tmp file behind.
    /// </summary>
    static void PublicationTests()
    {
        var directory = Path.Combine(Path.GetTempPath(), "offset-installer-publication-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        try
        {
            foreach (var name in new[] { "OffsetHospital.dll", "Assembly-CSharp.original.dll" })
            {
                var path = Path.Combine(directory, name);
                var complete = new byte[] { 1, 2, 3, 4, 5, 6 };
                // The callback writes two of the six bytes and then throws, which simulates a
                // storage failure partway through staging; ThrowsIo requires the IOException to
                // reach the caller.
                ThrowsIo(() => Program.PublishNew(path, complete, (stream, bytes) =>
                {
                    stream.Write(bytes.AsSpan(0, 2));
                    throw new IOException("Fixture: storage failure after partial staging write");
                }), "partial staging write surfaces storage failure");
                Check(!File.Exists(path), "partial companion or backup never appears at its final path");
                Check(Directory.GetFiles(directory, "*.tmp").Length == 0, "failed owned staging file is cleaned");
                Program.PublishNew(path, complete);
                Check(File.ReadAllBytes(path).SequenceEqual(complete), "retry publishes complete bytes after a failed staging write");
                // A second publication to a path that now exists must fail with an IOException
                // rather than replace the file.
                ThrowsIo(() => Program.PublishNew(path, [99]), "new publication refuses an existing destination");
                Check(File.ReadAllBytes(path).SequenceEqual(complete), "new publication preserves foreign destination bytes");
                Check(Directory.GetFiles(directory, "*.tmp").Length == 0, "refused publication cleans only its staging file");
            }
        }
        finally { if (Directory.Exists(directory)) Directory.Delete(directory, true); }
    }

    /// <summary>
    /// Builds a module whose TypeDef rows put a nested type after an unrelated root type, rewrites
    /// it with Cecil, and checks that GameTypeTokens maps each original token to the token in the
    /// rewritten bytes.
    /// </summary>
    static void TypeTokenTests()
    {
        using var module = ModuleDefinition.CreateModule("NestedTypeFixture", ModuleKind.Dll);
        var outer = new TypeDefinition("Fixture", "Outer", TypeAttributes.Public, module.TypeSystem.Object);
        var nested = new TypeDefinition("", "Nested", TypeAttributes.NestedPublic, module.TypeSystem.Object);
        outer.NestedTypes.Add(nested);
        module.Types.Add(outer);
        // Cecil writes Nested directly after Outer, so the TypeDef rows start out as <Module>,
        // Outer, Nested, After.
        module.Types.Add(new TypeDefinition("Fixture", "After", TypeAttributes.Public, module.TypeSystem.Object));
        using var stream = new MemoryStream(); module.Write(stream);
        var interleaved = stream.ToArray();
        using (var reader = new PEReader(new MemoryStream(interleaved)))
        {
            var metadata = reader.GetMetadataReader();
            var metadataStart = reader.PEHeaders.MetadataStartOffset;
            var typeDefOffset = metadataStart + metadata.GetTableMetadataOffset(TableIndex.TypeDef);
            var rowSize = metadata.GetTableRowSize(TableIndex.TypeDef);
            // Rows 3 and 4 (zero-based 2 and 3) are swapped in the raw bytes, so After becomes row
            // 3 and Nested row 4.
            var thirdRow = interleaved.AsSpan(typeDefOffset + rowSize * 2, rowSize);
            var fourthRow = interleaved.AsSpan(typeDefOffset + rowSize * 3, rowSize);
            var saved = thirdRow.ToArray();
            fourthRow.CopyTo(thirdRow);
            saved.CopyTo(fourthRow);
            var nestedClassOffset = metadataStart + metadata.GetTableMetadataOffset(TableIndex.NestedClass);
            Check(metadata.GetTableRowSize(TableIndex.NestedClass) == 4, "fixture uses small nested TypeDef indices");
            // A NestedClass row of 4 bytes holds two 2-byte TypeDef indices; the first, the nested
            // type's row, is set to 4 to follow the moved Nested row.
            BinaryPrimitives.WriteUInt16LittleEndian(interleaved.AsSpan(nestedClassOffset, 2), 4);
        }
        using var fixture = ModuleDefinition.ReadModule(new MemoryStream(interleaved));
        // TypeDef tokens carry table 0x02 in the top byte and the row number below it, so 33554435
        // is 0x02000003 (row 3) and 33554436 is 0x02000004 (row 4).
        Check(fixture.GetType("Fixture.After").MetadataToken.ToUInt32() == 33554435u &&
            fixture.GetType("Fixture.Outer").NestedTypes.Single().MetadataToken.ToUInt32() == 33554436u,
            "fixture retains interleaved original TypeDef tokens");
        using var output = new MemoryStream();
        // Writing again lets Cecil restore its own order, with the nested type after Outer, so
        // After and Nested trade rows in the output.
        fixture.Write(output);
        var rewritten = output.ToArray();
        using var rewrittenModule = ModuleDefinition.ReadModule(new MemoryStream(rewritten));
        var tokens = Program.GameTypeTokens(interleaved, rewritten);
        // Four entries are <Module>, Outer, Nested and After, so nested types must be included as
        // well as top-level ones.
        Check(tokens.Count == 4,
            "recursive token map includes module, root and nested types");
        Check(tokens["33554435"] == rewrittenModule.GetType("Fixture.After").MetadataToken.ToUInt32() && tokens["33554435"] == 33554436u,
            "root token follows actual rewritten output");
        Check(tokens["33554436"] == rewrittenModule.GetType("Fixture.Outer").NestedTypes.Single().MetadataToken.ToUInt32() && tokens["33554436"] == 33554435u,
            "nested token follows actual rewritten output");
        // After the rename, the rewritten output has no type named Fixture.After, so the original
        // After token cannot be matched by full name.
        rewrittenModule.GetType("Fixture.After").Name = "MissingOriginalName";
        using var renamed = new MemoryStream();
        rewrittenModule.Write(renamed);
        Throws(() => Program.GameTypeTokens(interleaved, renamed.ToArray()), "missing rewritten full type name fails closed");
    }

    /// <summary>
    /// The companion declares its own TH20.App, so Tick's parameter resolves to a type in the
    /// companion itself, while the game side carries MainScript and its quit logic.
    /// </summary>
    static byte[] Fixture(bool companion)
    {
        using var module = ModuleDefinition.CreateModule(companion ? "OffsetHospital" : "Assembly-CSharp", ModuleKind.Dll);
        // Fixed MVIDs keep the fixture bytes stable between runs; the companion value is the one
        // checked by "companion identity retained".
        module.Mvid = new Guid(companion ? "72626145-036e-4ab2-97c0-cfa23829d1b1" : "76ef7855-b93d-4431-91d9-b35066335a45");
        module.Assembly.Name.Version = new Version(1, 1, 0, 0);
        var mustCall = new TypeDefinition("TH20", "MustCallDestroy", TypeAttributes.Public, module.TypeSystem.Object);
        module.Types.Add(mustCall);
        // NewSlot makes MustCallDestroy.Destroy the root virtual slot; App.Destroy below omits
        // NewSlot, so it overrides that slot.
        var destroy = new MethodDefinition("Destroy", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.NewSlot, module.TypeSystem.Void);
        mustCall.Methods.Add(destroy); destroy.Body.Instructions.Add(Instruction.Create(OpCodes.Ret));
        var app = new TypeDefinition("TH20", "App", TypeAttributes.Public, mustCall); module.Types.Add(app);
        // ShouldQuitNow always returns true here; the patch checks only inspect IL and never run
        // it.
        var shouldQuitNow = new MethodDefinition("ShouldQuitNow", MethodAttributes.Public | MethodAttributes.Virtual, module.TypeSystem.Boolean);
        app.Methods.Add(shouldQuitNow);
        shouldQuitNow.Body.Instructions.Add(Instruction.Create(OpCodes.Ldc_I4_1));
        shouldQuitNow.Body.Instructions.Add(Instruction.Create(OpCodes.Ret));
        var appDestroy = new MethodDefinition("Destroy", MethodAttributes.Public | MethodAttributes.Virtual, module.TypeSystem.Void);
        app.Methods.Add(appDestroy); appDestroy.Body.Instructions.Add(Instruction.Create(OpCodes.Ret));
        if (companion)
        {
            // Abstract plus Sealed is how IL marks a C# static class.
            var mod = new TypeDefinition("OffsetHospital", "Mod", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed, module.TypeSystem.Object);
            module.Types.Add(mod);
            var tick = new MethodDefinition("Tick", MethodAttributes.Public | MethodAttributes.Static, module.TypeSystem.Void);
            tick.Parameters.Add(new ParameterDefinition(app));
            mod.Methods.Add(tick); tick.Body.Instructions.Add(Instruction.Create(OpCodes.Ret));
            var shutdown = new MethodDefinition("Shutdown", MethodAttributes.Public | MethodAttributes.Static, module.TypeSystem.Void);
            mod.Methods.Add(shutdown); shutdown.Body.Instructions.Add(Instruction.Create(OpCodes.Ret));
        }
        else
        {
            var type = new TypeDefinition("TH20", "MainScript", TypeAttributes.Public, module.TypeSystem.Object); module.Types.Add(type);
            var field = new FieldDefinition("_app", FieldAttributes.Private, app); type.Fields.Add(field);
            var update = new MethodDefinition("Update", MethodAttributes.Private, module.TypeSystem.Void); type.Methods.Add(update);
            update.Body.Instructions.Add(Instruction.Create(OpCodes.Ret));
            var quit = new MethodDefinition("OnApplicationQuit", MethodAttributes.Private, module.TypeSystem.Void); type.Methods.Add(quit);
            // Building the Ret first lets both brfalse.s instructions target it before it is
            // appended.
            var quitReturn = Instruction.Create(OpCodes.Ret);
            quit.Body.Instructions.Add(Instruction.Create(OpCodes.Ldarg_0));
            quit.Body.Instructions.Add(Instruction.Create(OpCodes.Ldfld, field));
            // Both branches share one Ret target, which the check "null and denied-quit branches
            // bypass both shutdown and destroy" relies on.
            quit.Body.Instructions.Add(Instruction.Create(OpCodes.Brfalse_S, quitReturn));
            quit.Body.Instructions.Add(Instruction.Create(OpCodes.Ldarg_0));
            quit.Body.Instructions.Add(Instruction.Create(OpCodes.Ldfld, field));
            quit.Body.Instructions.Add(Instruction.Create(OpCodes.Callvirt, shouldQuitNow));
            quit.Body.Instructions.Add(Instruction.Create(OpCodes.Brfalse_S, quitReturn));
            quit.Body.Instructions.Add(Instruction.Create(OpCodes.Ldarg_0));
            quit.Body.Instructions.Add(Instruction.Create(OpCodes.Ldfld, field));
            // The callvirt names MustCallDestroy.Destroy, not App.Destroy, which is why the main
            // test expects the TH20.MustCallDestroy::Destroy() full name.
            quit.Body.Instructions.Add(Instruction.Create(OpCodes.Callvirt, destroy));
            quit.Body.Instructions.Add(quitReturn);
        }
        using var stream = new MemoryStream(); module.Write(stream); return stream.ToArray();
    }

    static void Check(bool condition, string name)
    {
        // The count goes up before the condition is tested, so a failing check is also counted,
        // but Run then stops and never prints the total.
        assertions++;
        if (!condition) throw new InvalidOperationException("Test failed: " + name);
    }

    static void Throws(Action action, string name)
    {
        try { action(); }
        catch (InvalidOperationException) { assertions++; return; }
        throw new InvalidOperationException("Test failed: " + name);
    }

    static void ThrowsIo(Action action, string name)
    {
        try { action(); }
        catch (IOException) { assertions++; return; }
        throw new InvalidOperationException("Test failed: " + name);
    }
}
