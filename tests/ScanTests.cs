/*
 * Runs the adapter's scan against real git repositories built in temp folders by the Repo helpers.
 * Each test checks the returned findings by category, item, value, status and risk, so git.exe
 * must be reachable on the path.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GitForgeUltimate;
using Xunit;
namespace GitForgeUltimate.Tests;
public class ScanTests
{
/// <summary>
/// A root that does not exist still gives the git version row first, then one critical Scope row,
/// and nothing else.
/// </summary>
[Fact]public async Task MissingRootGivesGitRuntimeAndUnavailableScopeOnly(){var f=await Repo.Scan(Path.Combine(Repo.Temp(),"none"));Assert.Equal(2,f.Length);Assert.Equal(("Git Runtime","OK"),(f[0].Category,f[0].Status));Assert.StartsWith("git version",f[0].Value);Assert.Equal(("Scope","Critical","Unavailable"),(f[1].Category,f[1].Risk,f[1].Value));}
[Fact]public async Task RepositoryRowsShowBranchChangesUpstreamStructureAndConfig()
{var root=Repo.Temp();var (remote,app)=Repo.Tracked(root,"app");
// A second clone pushes one commit. After app fetches it, app is behind 1, and its two new local
// commits make it ahead 2.
var other=Repo.Clone(remote);Repo.Commit(other,"b.txt");Repo.Git(other,"push");
Repo.Commit(app,"c.txt");Repo.Commit(app,"d.txt");Repo.Git(app,"fetch");Repo.Git(app,"branch dev");Repo.Git(app,"tag v1");File.WriteAllText(Path.Combine(app,"a.txt"),"stashed");Repo.Git(app,"stash");
// The worktree add creates a branch named wt, so app has main, dev and wt as its 3 branches. The
// submodule add stages .gitmodules and sub, and new.txt is untracked, which gives 3 changed. The
// stashed a.txt edit adds no change.
Repo.Git(app,$"worktree add \"{Path.Combine(Repo.Temp(),"wt")}\"");Repo.Git(app,$"-c protocol.file.allow=always submodule add \"{remote}\" sub");Repo.Git(app,"config core.autocrlf input");File.WriteAllText(Path.Combine(app,"new.txt"),"n");
// The remote, the other clone and the worktree lie outside root, and sub is nested in app. The 3
// discovered repositories are therefore app, solo and the commitless empty one, which must be
// marked Critical.
var solo=Repo.Init(Path.Combine(root,"solo"));Repo.Commit(solo,"a.txt");Repo.Init(Path.Combine(root,"empty"));
var f=await Repo.Scan(root);string Value(string c,string i)=>f.Single(x=>x.Category==c&&x.Item==i).Value;
Assert.Equal("3",Value("Scope","Repositories discovered"));
Assert.Equal("main • 3 changed • behind 1 / ahead 2",Value("Repositories","app"));
Assert.Equal("main • 0 changed • no upstream",Value("Repositories","solo"));
Assert.Equal(("Critical","Critical"),f.Where(x=>x.Category=="Repositories"&&x.Item=="empty").Select(x=>(x.Status,x.Risk)).Single());
var structure=f.Single(x=>x.Category=="Repository Structure"&&x.Item=="app");Assert.Equal("3 branches • 1 tags • 1 stashes",structure.Value);Assert.Equal("2 worktrees • 1 submodules",structure.Detail);
Assert.Equal("input",Value("Configuration","app core.autocrlf"));Assert.Equal("Not set",Value("Configuration","solo core.autocrlf"));}
[Fact]public async Task DiscoverySkipsGeneratedNestedAndTooDeepFolders()
{var root=Repo.Temp();foreach(var d in new[]{"node_modules/r","bin/r","obj/r","outer","outer/inner","1/2/3/4/5/6/seven","1/2/3/4/5/6/7/eight"})Repo.Init(Path.Combine(root,d));
// Repositories under node_modules, bin and obj are skipped, and inner is skipped because it lies
// inside outer. The depth limit keeps seven, seven levels down, and drops eight, eight levels
// down.
var f=await Repo.Scan(root);Assert.Equal(new[]{"outer","seven"},f.Where(x=>x.Category=="Repositories").Select(x=>x.Item).OrderBy(x=>x));}
/// <summary>
/// All four files are committed, yet only .env and id_rsa must appear as Preflight findings. The
/// .bin file is committed small and then grown to 51 MiB, which must show as 51.0 MB under its
/// non-ASCII name.
/// </summary>
[Fact]public async Task TrackedSecretsAndLargeFilesAreFlagged()
{var repo=Repo.Init(Path.Combine(Repo.Temp(),"r"));foreach(var n in new[]{".env","id_rsa","prod.env","id_rsa.pub"})File.WriteAllText(Path.Combine(repo,n),"k");Repo.Commit(repo,"größe.bin");using(var s=new FileStream(Path.Combine(repo,"größe.bin"),FileMode.Open))s.SetLength(51L*1024*1024);
var f=await Repo.Scan(Path.GetDirectoryName(repo)!);Assert.Equal(new[]{".env","id_rsa"},f.Where(x=>x.Category=="Preflight").Select(x=>x.Item).OrderBy(x=>x));Assert.All(f.Where(x=>x.Category=="Preflight"),x=>Assert.Equal("Critical",x.Risk));
var large=f.Single(x=>x.Category=="Large Files");Assert.Equal(("größe.bin","51.0 MB"),(large.Item,large.Value));}
/// <summary>
/// A token that is already cancelled must give a snapshot with an error and no findings, not an
/// exception.
/// </summary>
[Fact]public async Task CancelledScanReturnsSnapshotWithError(){var root=Repo.Temp();Repo.Init(Path.Combine(root,"r"));var x=await new ProductAdapter().ScanAsync(new(){Root=root},new CancellationToken(true));Assert.NotNull(x.Error);Assert.Empty(x.Findings);}
}
