/*
 * Runs each adapter tool against repositories made by the Repo helpers and checks the effect on
 * disk or in git. Row finds the scanned Repositories finding whose path is the repo, so each tool
 * gets the kind of row the window would pass. Run pairs that row with default settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GitForgeUltimate;
using Xunit;
namespace GitForgeUltimate.Tests;
public class ToolTests
{
static readonly ProductAdapter Adapter=new();
static async Task<Finding> Row(string repo)=>(await Repo.Scan(Path.GetDirectoryName(repo)!)).Single(x=>x.Category=="Repositories"&&x.Path==repo);
static async Task<ToolResult> Run(string id,string repo)=>await Adapter.RunAsync(id,await Row(repo),new());
[Fact]public async Task ReportsWriteGitOutputToEvidenceFiles()
{var (_,repo)=Repo.Tracked(Repo.Temp(),"app");Repo.Git(repo,"tag v1");File.WriteAllText(Path.Combine(repo,"a.txt"),"unstaged");File.WriteAllText(Path.Combine(repo,"s.txt"),"staged");Repo.Git(repo,"add s.txt");var before=Repo.Git(repo,"status --porcelain");
// Each report must succeed and return a path under the Evidence data folder, and that file must
// contain the listed text. The submodule report expects no text, so only its file is checked.
foreach(var (id,text) in new[]{("status-report","## main...origin/main"),("log-report","add a.txt"),("reflog-report","commit (initial): add a.txt"),("remote-report","origin\t"),("tag-report","v1 | "),("worktree-report","branch refs/heads/main"),("submodule-report","")})
{var r=await Run(id,repo);Assert.True(r.Success,id);Assert.StartsWith(Path.Combine(SettingsStore.DataDirectory,"Evidence"),r.Output);Assert.Contains(text,File.ReadAllText(r.Output));}
// The unstaged hunk must come before the staged one in the patch. The porcelain status must also
// equal the one taken before the reports, which shows they leave the index alone.
var patch=File.ReadAllText((await Run("diff-patch",repo)).Output);Assert.True(patch.IndexOf("+unstaged")>=0&&patch.IndexOf("+unstaged")<patch.IndexOf("+staged"),patch);Assert.Equal(before,Repo.Git(repo,"status --porcelain"));}
/// <summary>
/// The other clone also pushes main to a branch named gone, which gives prune a remote ref to
/// remove later.
/// </summary>
[Fact]public async Task FetchPullPushAndPruneWorkAgainstALocalRemote()
{var (remote,repo)=Repo.Tracked(Repo.Temp(),"app");var other=Repo.Clone(remote);Repo.Commit(other,"b.txt");Repo.Git(other,"push origin main main:gone");
Assert.True((await Run("fetch",repo)).Success);Assert.Equal(Repo.Git(other,"rev-parse HEAD"),Repo.Git(repo,"rev-parse origin/main"));
Assert.True((await Run("pull",repo)).Success);Assert.True(File.Exists(Path.Combine(repo,"b.txt")));
Repo.Commit(repo,"c.txt");Assert.True((await Run("push",repo)).Success);Assert.Equal(Repo.Git(repo,"rev-parse HEAD"),Repo.Git(remote,"rev-parse main"));
// Once the remote deletes gone, prune must leave origin/main as the only remote-tracking branch.
Repo.Git(other,"push origin --delete gone");Assert.True((await Run("remote-prune",repo)).Success);Assert.Equal("origin/main",Repo.Git(repo,"branch -r --format=\"%(refname:short)\""));}
/// <summary>
/// count: 0 from count-objects means no loose objects remain, so gc is expected to have packed them
/// all.
/// </summary>
[Fact]public async Task IntegrityToolsSucceedAndGcPacksObjects()
{var repo=Repo.Init(Path.Combine(Repo.Temp(),"app"));Repo.Commit(repo,"a.txt");foreach(var id in new[]{"fsck","maintenance","gc"})Assert.True((await Run(id,repo)).Success,id);Assert.Contains("count: 0",Repo.Git(repo,"count-objects -v"));}
/// <summary>
/// The folder name contains a space, and the bundle name must start with my-app-. The file path is
/// read from the text after ': ' in the message, and the file must sit directly in the data folder
/// and list main.
/// </summary>
[Fact]public async Task BundleIsCreatedAndVerified()
{var repo=Repo.Init(Path.Combine(Repo.Temp(),"my app"));Repo.Commit(repo,"a.txt");var r=await Run("bundle",repo);Assert.True(r.Success,r.Message+r.Output);var file=r.Message.Split(": ")[1];Assert.Equal(SettingsStore.DataDirectory,Path.GetDirectoryName(file));Assert.StartsWith("my-app-",Path.GetFileName(file));Assert.Contains("refs/heads/main",Repo.Git(repo,$"bundle list-heads \"{file}\""));}
/// <summary>
/// a.txt is modified and u.txt is untracked, so the tree comes back clean only if stash also takes
/// untracked files.
/// </summary>
[Fact]public async Task StashApplyKeepsAndPopRemovesTheStash()
{var repo=Repo.Init(Path.Combine(Repo.Temp(),"app"));Repo.Commit(repo,"a.txt");File.WriteAllText(Path.Combine(repo,"a.txt"),"changed");File.WriteAllText(Path.Combine(repo,"u.txt"),"untracked");
Assert.True((await Run("stash",repo)).Success);Assert.Equal("",Repo.Git(repo,"status --porcelain"));Assert.Contains("GitForge ",Repo.Git(repo,"stash list"));
// Apply restores the edit and must leave the single stash entry in place.
Assert.True((await Run("stash-apply",repo)).Success);Assert.Equal("changed",File.ReadAllText(Path.Combine(repo,"a.txt")));Assert.Single(Repo.Git(repo,"stash list").Split('\n'));
// a.txt is reset and u.txt deleted first so pop can restore both cleanly. Afterwards u.txt is back
// and the stash list is empty.
Repo.Git(repo,"checkout -- a.txt");File.Delete(Path.Combine(repo,"u.txt"));Assert.True((await Run("stash-pop",repo)).Success);Assert.True(File.Exists(Path.Combine(repo,"u.txt")));Assert.Equal("",Repo.Git(repo,"stash list"));}
/// <summary>
/// The remote is renamed app.git, so the clone is expected in a folder named app. Root holds an
/// environment variable that must be expanded, and the trailing slash and space in Endpoints must
/// be tolerated.
/// </summary>
[Fact]public async Task CloneAndInitWorkFromSettingsAlone()
{var (remote,repo)=Repo.Tracked(Repo.Temp(),"src");var url=Path.Combine(Path.GetDirectoryName(remote)!,"app.git");Directory.Move(remote,url);var root=Repo.Temp();Environment.SetEnvironmentVariable("GITFORGE_TEST_ROOT",root);
Assert.True((await Adapter.RunAsync("clone",null!,new(){Root="%GITFORGE_TEST_ROOT%",Endpoints=url+"/ "})).Success);Assert.Equal(Repo.Git(repo,"rev-parse HEAD"),Repo.Git(Path.Combine(root,"app"),"rev-parse HEAD"));
var fresh=Path.Combine(root,"fresh");Assert.True((await Adapter.RunAsync("init",null!,new(){Root=Path.Combine("%GITFORGE_TEST_ROOT%","fresh")})).Success);Assert.True(Directory.Exists(Path.Combine(fresh,".git")));}
[Fact]public async Task ErrorPathsGiveTheirMessages()
{var repo=Repo.Init(Path.Combine(Repo.Temp(),"app"));File.WriteAllText(Path.Combine(repo,".env"),"k");Repo.Commit(repo,"a.txt");var f=await Repo.Scan(Path.GetDirectoryName(repo)!);
// Both a null row and a Preflight row count as no repository row for tools that need one.
Assert.Equal("Select a repository row first.",(await Adapter.RunAsync("status-report",null!,new())).Message);Assert.Equal("Select a repository row first.",(await Adapter.RunAsync("fsck",f.Single(x=>x.Category=="Preflight"),new())).Message);
// Clone with only Root set, and init with nothing set, each name the setting that is missing.
Assert.Equal("Configure remote URL in Endpoints/lists and destination parent in Root/scope.",(await Adapter.RunAsync("clone",null!,new(){Root=repo})).Message);Assert.Equal("Configure Root/scope first.",(await Adapter.RunAsync("init",null!,new())).Message);
// An unknown id fails with its own message even when a valid row is given.
var unknown=await Adapter.RunAsync("nope",f.Single(x=>x.Category=="Repositories"),new());Assert.Equal((false,"Unknown tool."),(unknown.Success,unknown.Message));}
}
