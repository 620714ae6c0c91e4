/*
 * Checks a fixed build of a Unity game's managed assembly, patches it with Mono.Cecil to call into
 * a companion assembly, and reverts the change. Main parses a command and options, builds
 * InstallationPaths for the game directory and dispatches to Inspect, Metadata, Install or
 * Uninstall. Install verifies the original and runtime hashes, patches in memory, then publishes a
 * backup, a JSON manifest, the companion and the patched assembly in that order. Uninstall and
 * install rollback go through Restore, which re-checks the backup, assembly and companion hashes
 * before changing anything. File contents are read through ReadBounded and written through
 * StageAndPublish, both of which refuse reparse points.
 */
using System.Diagnostics; using System.Globalization; using System.Security.Cryptography; using System.Text; using System.Text.Json;
using Mono.Cecil; using Mono.Cecil.Cil;
namespace OffsetHospital.Installer;
/// <summary>
/// Returns 0 after help, self-test or a finished command, and 1 after any exception, whose message
/// is printed after "Refused: ". The command is checked before options are parsed. metadata needs
/// only --companion and never builds InstallationPaths; the other commands require --game.
/// </summary>
internal static class Program { internal const string OriginalHash="dd638c4293a769183c10bb6621de045ddfbcb02d2de72b62b035f69953f5d958",RuntimeHash="11b7012b81a2cc5fc45fd9fdcf976c78bde4461c1da82cb97de6f37b6f39fca4",CompanionName="OffsetHospital.dll",PatchRevision="update-tick-guarded-quit-shutdown-v2";public static int Main(string[] args){try{if(args.Length==1&&args[0]=="self-test"){SelfTests.Run();return 0;}if(args.Length==0||args[0]is "--help"or"help"){Console.WriteLine("Offset Hospital installer 1.1.0\ninspect --game <TPH directory>\nmetadata --companion <OffsetHospital.dll>\ninstall --game <TPH directory> --companion <OffsetHospital.dll> --companion-sha256 <hash> [--dry-run]\nuninstall --game <TPH directory> [--dry-run]\nself-test\n\nClose Two Point Hospital before install or uninstall. Save backups remain your responsibility.");return 0;}string command=args[0];if(command is not("inspect"or"metadata"or"install"or"uninstall"))throw new InvalidOperationException("Unknown command.");var options=Parse(args.Skip(1).ToArray());if(command=="metadata"){Metadata(Path.GetFullPath(Required(options,"--companion")));return 0;}var files=new InstallationPaths(Path.GetFullPath(Required(options,"--game")));bool dryRun=options.ContainsKey("--dry-run");switch(command){case"inspect":Inspect(files);break;case"install":Install(files,Path.GetFullPath(Required(options,"--companion")),Required(options,"--companion-sha256"),dryRun);break;case"uninstall":Uninstall(files,dryRun);break;}return 0;}catch(Exception ex){Console.Error.WriteLine("Refused: "+ex.Message);return 1;}}
/// <summary>
/// Only the four known options are accepted, each at most once. --dry-run takes no value and is
/// stored as "true"; any other option consumes the next argument, so "--game --dry-run" stores
/// "--dry-run" as the game path. A valued option with nothing after it throws.
/// </summary>
static Dictionary<string,string> Parse(string[] args){var result=new Dictionary<string,string>(StringComparer.Ordinal);for(int i=0;i<args.Length;i++){string name=args[i];if(name is not("--game"or"--companion"or"--companion-sha256"or"--dry-run"))throw new InvalidOperationException("Unknown option: "+name);string value=name=="--dry-run"?"true":(++i>=args.Length?throw new InvalidOperationException("Missing value: "+name):args[i]);if(!result.TryAdd(name,value))throw new InvalidOperationException("Repeated option: "+name);}return result;}
/// <summary>
/// An absent option and an empty value are rejected alike.
/// </summary>
static string Required(Dictionary<string,string> options,string name)=>options.TryGetValue(name,out string? value)&&value.Length>0?value:throw new InvalidOperationException("Required option: "+name);
/// <summary>
/// Changes no files. OriginalMatched needs both the fixed hash and the MVID. PatchedMatched needs a
/// manifest, a current assembly matching its patched hash, and a companion matching its companion
/// hash. A manifest that fails ReadState's identity checks makes inspect throw. Size caps are
/// 32&lt;&lt;20 bytes (32 MiB) for the assembly and 16&lt;&lt;20 for the companion.
/// </summary>
static void Inspect(InstallationPaths files){var state=ReadState(files);byte[] data=ReadBounded(files.Assembly,32<<20);using var module=ModuleDefinition.ReadModule(new MemoryStream(data));Console.WriteLine(JsonSerializer.Serialize(new{Game=files.Game,OriginalSha256=Hash(data),CurrentMvid=module.Mvid,OriginalMatched=Hash(data)==OriginalHash&&module.Mvid==OriginalMvid,PatchedMatched=state is not null&&Hash(data)==state.PatchedSha256&&File.Exists(files.Companion)&&Hash(ReadBounded(files.Companion,16<<20))==state.CompanionSha256,Manifest=File.Exists(files.Manifest)?files.Manifest:null,GameRunning=GameRunning(),GameTypeTokens=InstalledGameTypeTokens(files,state,data),State=state},Json));}
/// <summary>
/// Only the assembly name is checked here; Patch checks the version. Fields are limited to public
/// ones of the Mod and Director types.
/// </summary>
static void Metadata(string path){byte[] data=ReadBounded(path,16<<20);using var module=ModuleDefinition.ReadModule(new MemoryStream(data));if(module.Assembly.Name.Name!="OffsetHospital")throw new InvalidOperationException("Expected the Offset Hospital companion assembly.");Console.WriteLine(JsonSerializer.Serialize(new{Name=module.Assembly.Name.Name,Version=module.Assembly.Name.Version.ToString(),Mvid=module.Mvid,Sha256=Hash(data),Types=module.Types.Where(t=>t.FullName is"OffsetHospital.Mod"or"OffsetHospital.Director").Select(t=>new{t.Namespace,t.Name,Token=t.MetadataToken.ToUInt32(),Fields=t.Fields.Where(f=>f.IsPublic).Select(f=>new{f.Name,Type=f.FieldType.FullName,f.IsStatic,f.IsInitOnly,Token=f.MetadataToken.ToUInt32()})})},Json));}
/// <summary>
/// Every check and the patch run in memory before anything is written, so a dry run reports the
/// full planned state. An existing backup is reused only if it hashes to the original. The manifest
/// is written as "prepared" before any game file changes, giving rollback and uninstall a record.
/// The process and original-hash checks repeat before each game-file change. On failure, Restore
/// removes the companion only if this run created it; if just the backup was made, it is deleted. A
/// failed rollback throws both messages instead.
/// </summary>
static void Install(InstallationPaths files,string companionPath,string expectedHash,bool dryRun){if(expectedHash.Length!=64||!expectedHash.All(Uri.IsHexDigit))throw new InvalidOperationException("Companion SHA256 must contain 64 hexadecimal characters.");if(ReadState(files)is not null)throw new InvalidOperationException("An installation manifest already exists. Inspect it or uninstall first.");byte[] original=ReadBounded(files.Assembly,32<<20);VerifyOriginal(original);if(Hash(ReadBounded(files.Runtime,32<<20))!=RuntimeHash)throw new InvalidOperationException("Unsupported Mono runtime build.");if(File.Exists(files.Companion))throw new InvalidOperationException("A companion file already exists in the game. It will not be overwritten.");byte[] companion=ReadBounded(companionPath,16<<20);if(!Hash(companion).Equals(expectedHash,StringComparison.OrdinalIgnoreCase))throw new InvalidOperationException("Companion SHA256 does not match the supplied package hash.");byte[] patched=Patch(original,companion,out var patchedMvid,out var companionMvid,Path.GetDirectoryName(files.Assembly));var gameTypeTokens=GameTypeTokens(original,patched);var expected=new InstallState(1,"1.1.0","prepared",files.Game,OriginalHash,Hash(patched),Hash(companion),OriginalMvid,patchedMvid,companionMvid);Console.WriteLine(JsonSerializer.Serialize(new{Action="install",DryRun=dryRun,Manifest=files.Manifest,State=expected,GameTypeTokens=gameTypeTokens},Json));if(dryRun)return;RequireStopped();EnsureUnredirected(files.StateDirectory);Directory.CreateDirectory(files.StateDirectory);bool backupCreated=false,manifestCreated=false,companionCreated=false;try{if(File.Exists(files.Backup))VerifyHash(files.Backup,OriginalHash,32<<20);else{PublishNew(files.Backup,original);backupCreated=true;}PublishNew(files.Manifest,JsonSerializer.SerializeToUtf8Bytes(expected,Json));manifestCreated=true;RequireStopped();VerifyHash(files.Assembly,OriginalHash,32<<20);PublishNew(files.Companion,companion);companionCreated=true;RequireStopped();VerifyHash(files.Assembly,OriginalHash,32<<20);WriteAtomic(files.Assembly,patched);VerifyHash(files.Assembly,expected.PatchedSha256,32<<20);var installed=expected with{Status="installed"};WriteAtomic(files.Manifest,JsonSerializer.SerializeToUtf8Bytes(installed,Json));Console.WriteLine("Installed. Original assembly and manifest: "+files.StateDirectory);}catch(Exception ex){try{RequireStopped();if(manifestCreated)Restore(files,expected,companionCreated);else if(backupCreated){VerifyHash(files.Backup,OriginalHash,32<<20);File.Delete(files.Backup);}Console.Error.WriteLine("Installation rolled back.");}catch(Exception rollback){throw new InvalidOperationException($"Installation failed: {ex.Message}. Rollback requires attention: {rollback.Message}. Manifest retained: {files.Manifest}");}throw;}}
/// <summary>
/// ValidateRestore runs before output, so a dry run still refuses mismatched files. The backup is
/// kept after restoring.
/// </summary>
static void Uninstall(InstallationPaths files,bool dryRun){var state=ReadState(files)??throw new InvalidOperationException("No installation manifest exists for this game directory.");ValidateRestore(files,state);Console.WriteLine(JsonSerializer.Serialize(new{Action="uninstall",DryRun=dryRun,RestoreSha256=OriginalHash,Manifest=files.Manifest},Json));if(dryRun)return;RequireStopped();Restore(files,state);Console.WriteLine("Original game assembly restored. Backup retained: "+files.Backup);}
/// <summary>
/// The current assembly must be exactly the original or the recorded patched build, and the backup
/// must still hash to the original. A missing companion passes. Rollback passes false when this run
/// did not write the companion, so an unrelated file is not checked.
/// </summary>
internal static void ValidateRestore(InstallationPaths files,InstallState state,bool verifyCompanion=true){VerifyHash(files.Backup,state.OriginalSha256,32<<20);string current=Hash(ReadBounded(files.Assembly,32<<20));if(current!=state.OriginalSha256&&current!=state.PatchedSha256)throw new InvalidOperationException("Game assembly changed after installation. No files were restored or deleted.");if(verifyCompanion&&File.Exists(files.Companion))VerifyHash(files.Companion,state.CompanionSha256,16<<20);}
/// <summary>
/// The assembly is rewritten only when it is not already the original, for example when install
/// failed before replacing it. The manifest is deleted last, so an earlier failure leaves it for a
/// later uninstall.
/// </summary>
internal static void Restore(InstallationPaths files,InstallState state,bool ownsCompanion=true){ValidateRestore(files,state,ownsCompanion);if(Hash(ReadBounded(files.Assembly,32<<20))!=state.OriginalSha256)WriteAtomic(files.Assembly,ReadBounded(files.Backup,32<<20));if(ownsCompanion&&File.Exists(files.Companion))File.Delete(files.Companion);File.Delete(files.Manifest);}
/// <summary>
/// Returns null only when no manifest exists. A manifest for another game directory
/// (case-insensitive), another original hash or MVID, a schema other than 1, or hashes not 64
/// characters long throws.
/// </summary>
static InstallState? ReadState(InstallationPaths files){if(!File.Exists(files.Manifest))return null;var state=JsonSerializer.Deserialize<InstallState>(ReadBounded(files.Manifest,64<<10),Json)??throw new InvalidOperationException("Invalid installation manifest.");if(state.Schema!=1||state.OriginalSha256!=OriginalHash||state.OriginalMvid!=OriginalMvid||!string.Equals(state.GameDirectory,files.Game,StringComparison.OrdinalIgnoreCase)||state.PatchedSha256.Length!=64||state.CompanionSha256.Length!=64)throw new InvalidOperationException("Installation manifest identity does not match this supported game directory.");return state;}
internal static byte[] Patch(byte[] original,byte[] companion,out Guid patchedMvid,out Guid companionMvid,string? managedDirectory=null){using var resolver=new DefaultAssemblyResolver();if(managedDirectory!=null)resolver.AddSearchDirectory(managedDirectory);using var game=ModuleDefinition.ReadModule(new MemoryStream(original),new ReaderParameters{AssemblyResolver=resolver});using var mod=ModuleDefinition.ReadModule(new MemoryStream(companion),new ReaderParameters{AssemblyResolver=resolver});if(mod.Assembly.Name.Name!="OffsetHospital"||mod.Assembly.Name.Version!=new Version(1,1,0,0))throw new InvalidOperationException("Unsupported companion assembly name/version.");var tick=mod.GetType("OffsetHospital.Mod")?.Methods.SingleOrDefault(m=>m.Name=="Tick"&&m.IsPublic&&m.IsStatic&&m.Parameters.Count==1&&m.Parameters[0].ParameterType.FullName=="TH20.App"&&m.ReturnType.FullName=="System.Void"&&!m.HasGenericParameters)??throw new InvalidOperationException("Companion main-thread Tick(TH20.App) entry point is unavailable.");var shutdown=mod.GetType("OffsetHospital.Mod")?.Methods.SingleOrDefault(m=>m.Name=="Shutdown"&&m.IsPublic&&m.IsStatic&&m.Parameters.Count==0&&m.ReturnType.FullName=="System.Void"&&!m.HasGenericParameters)??throw new InvalidOperationException("Companion Shutdown() entry point is unavailable.");var main=game.GetType("TH20.MainScript")??throw new InvalidOperationException("MainScript type is unavailable.");var app=main.Fields.SingleOrDefault(f=>f.Name=="_app"&&!f.IsStatic&&f.FieldType.FullName=="TH20.App")??throw new InvalidOperationException("MainScript app field is unavailable.");var update=main.Methods.SingleOrDefault(m=>m.Name=="Update"&&!m.IsStatic&&m.Parameters.Count==0&&m.ReturnType.FullName=="System.Void"&&m.HasBody&&m.Body.Instructions.Count>0)??throw new InvalidOperationException("MainScript update method is unavailable.");var quit=main.Methods.SingleOrDefault(m=>m.Name=="OnApplicationQuit"&&!m.IsStatic&&m.Parameters.Count==0&&m.ReturnType.FullName=="System.Void"&&m.HasBody&&m.Body.Instructions.Count>0)??throw new InvalidOperationException("MainScript quit method is unavailable.");if(game.GetType("TH20.App")?.BaseType.FullName!="TH20.MustCallDestroy")throw new InvalidOperationException("App destruction base type does not match the supported build.");var destroys=quit.Body.Instructions.Where(instruction=>instruction.OpCode==OpCodes.Callvirt&&instruction.Operand is MethodReference m&&m.DeclaringType.FullName=="TH20.MustCallDestroy"&&m.Name=="Destroy"&&m.HasThis&&m.Parameters.Count==0&&!m.HasGenericParameters&&m.ReturnType.FullName=="System.Void"&&instruction.Previous?.OpCode==OpCodes.Ldfld&&instruction.Previous.Operand is FieldReference f&&f.FullName==app.FullName).ToArray();if(destroys.Length!=1)throw new InvalidOperationException("MainScript quit must contain exactly one supported App.Destroy() call.");var reference=mod.Assembly.Name;if(game.AssemblyReferences.Any(r=>r.Name==reference.Name))throw new InvalidOperationException("Assembly already references the companion.");var gameReference=new AssemblyNameReference(reference.Name,reference.Version);game.AssemblyReferences.Add(gameReference);var modType=new TypeReference(tick.DeclaringType.Namespace,tick.DeclaringType.Name,game,gameReference);var tickReference=new MethodReference("Tick",game.TypeSystem.Void,modType){HasThis=false};tickReference.Parameters.Add(new ParameterDefinition(app.FieldType));var il=update.Body.GetILProcessor();var first=update.Body.Instructions[0];il.InsertBefore(first,il.Create(OpCodes.Ldarg_0));il.InsertBefore(first,il.Create(OpCodes.Ldfld,app));il.InsertBefore(first,il.Create(OpCodes.Call,tickReference));update.Body.MaxStackSize=Math.Max(1,update.Body.MaxStackSize);var quitIl=quit.Body.GetILProcessor();quitIl.InsertBefore(destroys[0],quitIl.Create(OpCodes.Call,new MethodReference(shutdown.Name,game.TypeSystem.Void,modType){HasThis=false}));byte[] digest=SHA256.HashData(Encoding.UTF8.GetBytes("OffsetHospital/installer/1.1.0/"+PatchRevision+"/"+Hash(original)+"/"+Hash(companion)));patchedMvid=new Guid(digest.AsSpan(0,16));game.Mvid=patchedMvid;companionMvid=mod.Mvid;using var result=new MemoryStream();game.Write(result);return result.ToArray();}
/// <summary>
/// Keys are original TypeDef tokens as decimal strings; values are the same-named type's token
/// after rewriting. Equal counts and every original name being found mean identical name sets,
/// because IndexTypes rejects duplicates. For example, token 0x02000005 gives key "33554437".
/// </summary>
internal static SortedDictionary<string,uint> GameTypeTokens(byte[] original,byte[] rewritten){using var source=ModuleDefinition.ReadModule(new MemoryStream(original));using var updated=ModuleDefinition.ReadModule(new MemoryStream(rewritten));var before=IndexTypes(source);var after=IndexTypes(updated);if(before.Count!=after.Count)throw new InvalidOperationException("Rewritten game TypeDef set does not match the original.");var result=new SortedDictionary<string,uint>(StringComparer.Ordinal);foreach(var (name,token) in before){if(!after.TryGetValue(name,out uint rewrittenToken))throw new InvalidOperationException("Rewritten game type is missing: "+name);result.Add(token.ToString(CultureInfo.InvariantCulture),rewrittenToken);}return result;}
/// <summary>
/// The backup must still hash to the manifest's original before it is compared.
/// </summary>
static SortedDictionary<string,uint>? InstalledGameTypeTokens(InstallationPaths files,InstallState? state,byte[] current){if(state is null||Hash(current)!=state.PatchedSha256)return null;byte[] original=ReadBounded(files.Backup,32<<20);if(Hash(original)!=state.OriginalSha256)throw new InvalidOperationException("Original backup identity changed; TypeDef mapping is unavailable.");return GameTypeTokens(original,current);}
/// <summary>
/// Walks top-level and nested types with an explicit stack, keyed by Cecil full names, where nested
/// types use '/'. Throws past 16384 indexed or pending types, and on a non-TypeDef token, RID 0 or
/// a repeated token.
/// </summary>
static Dictionary<string,uint> IndexTypes(ModuleDefinition module){var result=new Dictionary<string,uint>(StringComparer.Ordinal);var tokens=new HashSet<uint>();var traversal=new Stack<TypeDefinition>(module.Types);while(traversal.Count>0){if(result.Count>=16384||traversal.Count>16384)throw new InvalidOperationException("Game metadata exceeds 16384 TypeDefs.");var type=traversal.Pop();var token=type.MetadataToken;if(token.TokenType!=TokenType.TypeDef||token.RID==0||!tokens.Add(token.ToUInt32()))throw new InvalidOperationException("Game TypeDef token is missing or duplicated.");if(!result.TryAdd(type.FullName,token.ToUInt32()))throw new InvalidOperationException("Game type name is duplicated: "+type.FullName);foreach(var nested in type.NestedTypes)traversal.Push(nested);}return result;}
/// <summary>
/// The hash is checked before the module is parsed, so only the expected bytes reach Cecil.
/// </summary>
static void VerifyOriginal(byte[] original){if(Hash(original)!=OriginalHash)throw new InvalidOperationException("Unsupported or modified game assembly. Expected Steam Two Point Hospital 1.30.0 build 20226401.");using var module=ModuleDefinition.ReadModule(new MemoryStream(original));if(module.Mvid!=OriginalMvid)throw new InvalidOperationException("Game assembly MVID does not match the supported build.");}
/// <summary>
/// Gives 64 lowercase hex characters. Other comparisons are ordinal, but the user-supplied
/// companion hash is compared ignoring case.
/// </summary>
internal static string Hash(byte[] data)=>Convert.ToHexStringLower(SHA256.HashData(data));
static void VerifyHash(string path,string hash,int limit){if(Hash(ReadBounded(path,limit))!=hash)throw new InvalidOperationException("File identity changed: "+path);}
/// <summary>
/// Rejects empty files and files over the limit, so the int cast cannot overflow. FileShare.Read
/// blocks writers while the file is open.
/// </summary>
internal static byte[] ReadBounded(string path,int limit){EnsureUnredirected(path);using var stream=new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.Read);if(stream.Length<1||stream.Length>limit)throw new InvalidOperationException("File length outside supported bounds: "+path);byte[] result=new byte[(int)stream.Length];stream.ReadExactly(result);return result;}
/// <summary>
/// File.Move without overwrite makes publishing throw if the target already exists. An optional
/// write delegate replaces the plain write of the bytes.
/// </summary>
internal static void PublishNew(string path,byte[] bytes,Action<Stream,byte[]>? write=null)=>StageAndPublish(path,bytes,replace:false,write);
static void WriteAtomic(string path,byte[] bytes)=>StageAndPublish(path,bytes,replace:true,write:null);
/// <summary>
/// Stages in a uniquely named file beside the target, so the final move or replace stays in one
/// directory. CreateNew refuses an existing name. Write-through and Flush(true) push the bytes to
/// disk before publishing. The redirect check repeats just before publishing. The finally block
/// removes the staged file only if this call created it and publishing did not finish.
/// </summary>
static void StageAndPublish(string path,byte[] bytes,bool replace,Action<Stream,byte[]>? write){EnsureUnredirected(path);string staged=path+".offset-"+Guid.NewGuid().ToString("N")+".tmp";bool created=false,published=false;try{using(var stream=new FileStream(staged,FileMode.CreateNew,FileAccess.Write,FileShare.None,4096,FileOptions.WriteThrough)){created=true;if(write is null)stream.Write(bytes);else write(stream,bytes);stream.Flush(true);}EnsureUnredirected(path);if(replace&&File.Exists(path))File.Replace(staged,path,null);else File.Move(staged,path,overwrite:false);published=true;}finally{if(created&&!published&&File.Exists(staged))File.Delete(staged);}}
/// <summary>
/// Checks the path and every ancestor up to the root. Components that do not exist yet are skipped,
/// so a file can be checked before it is created.
/// </summary>
static void EnsureUnredirected(string path){for(string? item=Path.GetFullPath(path);item is not null;item=Path.GetDirectoryName(item))if((File.Exists(item)||Directory.Exists(item))&&(File.GetAttributes(item)&FileAttributes.ReparsePoint)!=0)throw new InvalidOperationException("Refusing a redirected file or directory: "+item);}
/// <summary>
/// Matches by process name only and disposes every returned Process.
/// </summary>
static bool GameRunning(){var processes=Process.GetProcessesByName("TPH");try{return processes.Length>0;}finally{foreach(var process in processes)process.Dispose();}}
static void RequireStopped(){if(GameRunning())throw new InvalidOperationException("Two Point Hospital is running. Close the game before changing its installed files.");}
internal static readonly Guid OriginalMvid=new("D72F2880-2F82-4527-8377-3A9AA638F2A6");
/// <summary>
/// The same indented options write console output and the manifest, and read the manifest back.
/// </summary>
internal static readonly JsonSerializerOptions Json=new(){WriteIndented=true};
/// <summary>
/// Status moves from "prepared" to "installed" through a with-copy; ReadState accepts only Schema
/// 1.
/// </summary>
internal sealed record InstallState(int Schema,string InstallerVersion,string Status,string GameDirectory,string OriginalSha256,string PatchedSha256,string CompanionSha256,Guid OriginalMvid,Guid PatchedMvid,Guid CompanionMvid);
/// <summary>
/// Game is a full path without a trailing separator. The state directory lives under local
/// application data, named by the SHA-256 of the upper-cased path, so paths differing only in case
/// share it, matching ReadState's case-insensitive check. stateRoot overrides the location.
/// </summary>
internal sealed class InstallationPaths{public InstallationPaths(string game,string? stateRoot=null){Game=Path.TrimEndingDirectorySeparator(Path.GetFullPath(game));string gameHash=Hash(Encoding.UTF8.GetBytes(Game.ToUpperInvariant()));StateDirectory=stateRoot??Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Offset","mods","two-point-hospital",gameHash);}public string Game{get;}public string Assembly=>Path.Combine(Game,"TPH_Data","Managed","Assembly-CSharp.dll");public string Companion=>Path.Combine(Game,"TPH_Data","Managed",CompanionName);public string Runtime=>Path.Combine(Game,"MonoBleedingEdge","EmbedRuntime","mono-2.0-bdwgc.dll");public string StateDirectory{get;}public string Manifest=>Path.Combine(StateDirectory,"installation.json");public string Backup=>Path.Combine(StateDirectory,"Assembly-CSharp.original.dll");}
}
