/*
 * Discovers Git repositories under a configured root, audits each one through the git command
 * line, and runs export or maintenance tools on a selected repository row. ScanAsync walks the
 * folder tree with FindRepos and issues a series of git queries per repository, turning each
 * answer into a Finding on one ScanSnapshot. RunAsync reads the repository path back from a
 * selected finding and sends the tool id to a git command, an evidence report or a bundle.
 * SettingsStore keeps settings, history, snapshots, bundles and reports in one data directory.
 * ResourcePetWindow shows a summary of a snapshot's counts.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Threading;
using System;
namespace GitForgeUltimate;
public sealed class ProductAdapter:IProductAdapter{public string Product=>"GitForge Ultimate";public string Brand=>"GITFORGE";public string Tagline=>"Multi-repository branch, remote, dirty-state, integrity, evidence and rescue control powered by real Git";public string InventoryTitle=>"REPOSITORY COMMAND CENTER";public IReadOnlyList<ToolSpec> Tools=>
[new ToolSpec("status-report","Export status report","Writes branch, porcelain status and upstream relation to a dated evidence file.",false),
new ToolSpec("log-report","Export commit graph","Writes a decorated all-branch commit graph to a dated text report.",false),
new ToolSpec("diff-patch","Export working diff","Writes staged and unstaged working-tree differences to a patch without changing files.",false),
new ToolSpec("reflog-report","Export reflog rescue map","Writes the repository reflog to a dated recovery report.",false),
new ToolSpec("remote-report","Export remote report","Writes remote URLs and remote branch state without fetching.",false),
new ToolSpec("tag-report","Export tag report","Writes tags with object and subject evidence.",false),
new ToolSpec("worktree-report","Export worktree report","Writes linked worktree state in porcelain format.",false),
new ToolSpec("submodule-report","Export submodule report","Writes recursive submodule status without updating submodules.",false),
new ToolSpec("fetch","Fetch selected repository","Fetches remote refs and prunes deleted remote branches without changing the worktree.",false),
new ToolSpec("remote-prune","Prune stale origin refs","Removes stale remote-tracking references for origin without touching local branches or files.",true),
new ToolSpec("pull","Fast-forward pull selected repository","Runs git pull --ff-only; refuses merge commits when fast-forward is impossible.",true),
new ToolSpec("push","Push selected repository","Pushes the current branch to its configured upstream.",true),
new ToolSpec("fsck","Verify repository objects","Runs git fsck --full and returns object integrity evidence.",false),
new ToolSpec("maintenance","Run Git maintenance","Runs Git's supported maintenance task set for the selected repository.",true),
new ToolSpec("gc","Optimize selected repository","Runs git gc using Git's standard maintenance behavior.",true),
new ToolSpec("bundle","Create rescue bundle","Creates and verifies an all-refs Git bundle in the GitForge data directory.",false),
new ToolSpec("stash","Stash tracked and untracked changes","Creates a dated GitForge stash including untracked files.",true),
new ToolSpec("stash-apply","Apply newest stash safely","Applies the newest stash without deleting it; conflicts remain visible.",true),
new ToolSpec("stash-pop","Pop newest stash","Applies and removes the newest stash; conflicts remain visible for manual resolution.",true),
new ToolSpec("clone","Clone configured remote","Clones the URL from the Endpoints/lists setting into the configured root folder.",true),
new ToolSpec("init","Initialize configured root","Initializes a Git repository in the configured root folder.",true)];
/// <summary>
/// Any exception, including cancellation from ThrowIfCancellationRequested, is caught and stored in
/// Error, so callers always get a snapshot holding the findings gathered so far. An empty Root
/// falls back to the current directory; otherwise environment variables such as %USERPROFILE% are
/// expanded.
/// </summary>
public async Task<ScanSnapshot> ScanAsync(ForgeSettings s,CancellationToken ct=default){var x=new ScanSnapshot();try
{var v=await Command.Run("git.exe","--version",ct);x.Findings.Add(new("Git Runtime","Git",v.Success?"OK":"Critical",v.Output.Trim(),v.Success?"Git executable available.":v.Message,"git.exe",v.Success?"Normal":"Critical"));var root=string.IsNullOrWhiteSpace(s.Root)?Environment.CurrentDirectory:Environment.ExpandEnvironmentVariables(s.Root);if(!Directory.Exists(root)){x.Findings.Add(new("Scope","Repository root","Critical","Unavailable","Configure an existing repository search root in Settings.",root,"Critical"));return x;}
// FindRepos yields lazily, so Take(200) also stops the directory walk once 200 repositories are
// found.
var repos=FindRepos(root).Take(200).ToList();x.Findings.Add(new("Scope","Repositories discovered",repos.Count>0?"OK":"Review",repos.Count.ToString(),"Adaptive search skips generated dependency/build directories and stops at depth 7.",root,repos.Count>0?"Normal":"Review"));
foreach(var repo in repos){ct.ThrowIfCancellationRequested();
// The rev-list output is two counts: commits only on the upstream side, then commits only on HEAD.
// It fails when the branch has no upstream, which is reported as "no upstream".
var branch=await Git(repo,"rev-parse --abbrev-ref HEAD",ct);var status=await Git(repo,"status --porcelain",ct);var remote=await Git(repo,"remote get-url origin",ct);var commit=await Git(repo,"log -1 --format=\"%h %ad %s\" --date=short",ct);var ab=await Git(repo,"rev-list --left-right --count @{upstream}...HEAD",ct);
// Each non-empty porcelain line is one changed or untracked path. A failed branch query rates the
// row Critical; otherwise any change rates it Review rather than Normal.
var changed=status.Output.Split('\n',StringSplitOptions.RemoveEmptyEntries).Length;var ahead=ab.Success?ParseAhead(ab.Output):"no upstream";x.Findings.Add(new("Repositories",Path.GetFileName(repo),branch.Success?"OK":"Critical",$"{branch.Output.Trim()} • {changed} changed • {ahead}",commit.Output.Trim()+" • origin "+remote.Output.Trim(),repo,branch.Success?(changed>0?"Review":"Normal"):"Critical"));
var branches=await Git(repo,"branch --format=\"%(refname:short)\"",ct);
var tags=await Git(repo,"tag --list",ct);
var stashes=await Git(repo,"stash list",ct);
var worktrees=await Git(repo,"worktree list --porcelain",ct);
var submodules=await Git(repo,"submodule status",ct);
// Porcelain worktree output has one "worktree " line per worktree, so only those lines are
// counted; the main working tree is included.
x.Findings.Add(new("Repository Structure",Path.GetFileName(repo),"Info",$"{Count(branches.Output)} branches • {Count(tags.Output)} tags • {Count(stashes.Output)} stashes",$"{Count(worktrees.Output,l=>l.StartsWith("worktree "))} worktrees • {Count(submodules.Output)} submodules",repo,"Info"));
var files=await Git(repo,"ls-files -z",ct);
// Paths from ls-files are relative to the repository root, so they are joined to it before any
// file-system check.
foreach(var rel in files.Output.Split('\0',StringSplitOptions.RemoveEmptyEntries)){var p=Path.Combine(repo,rel.Trim());var name=Path.GetFileName(p);
// Matches the bare file name exactly and ignores case, so "prod.env" or "id_rsa.pub" are not
// flagged.
if(new[]{".env","id_rsa","id_ed25519","credentials.json","secrets.json"}.Contains(name,StringComparer.OrdinalIgnoreCase))x.Findings.Add(new("Preflight",name,"Critical","Tracked sensitive filename","Filename heuristic only; review content and rotate exposed credentials if applicable.",p,"Critical"));
// The threshold is 50 MiB (52,428,800 bytes). Tracked files missing from the working tree are
// skipped by the Exists check, and I/O errors are swallowed so one bad path does not stop the
// scan.
try{var fi=new FileInfo(p);if(fi.Exists&&fi.Length>50L*1024*1024)x.Findings.Add(new("Large Files",rel,"Review",Fmt(fi.Length),"Large tracked working-tree file; consider Git LFS before repository growth becomes costly.",p,"Review"));}catch{}
}
// An unset key makes git config print nothing, which is shown as "Not set".
var cfg=await Git(repo,"config --get core.autocrlf",ct);x.Findings.Add(new("Configuration",Path.GetFileName(repo)+" core.autocrlf","Info",cfg.Output.Trim()==""?"Not set":cfg.Output.Trim(),"Line-ending configuration evidence.",repo,"Info"));}}
catch(Exception ex){x.Error=ex.Message;}
return x;}
public async Task<ToolResult> RunAsync(string id,Finding t,ForgeSettings s,CancellationToken ct=default)
{
// Only these three categories carry the repository folder as their path; Preflight and Large Files
// rows point at individual files, so they resolve to no repository.
var repo=t?.Category is "Repositories" or "Repository Structure" or "Configuration"?t.Path:null;
// clone and init work from settings alone and need no selected row. Quotes are stripped from the
// URL, and "--" keeps it from being read as an option. The target folder name comes from RepoName.
if(id=="clone"){if(string.IsNullOrWhiteSpace(s.Endpoints)||string.IsNullOrWhiteSpace(s.Root))return new(false,"Configure remote URL in Endpoints/lists and destination parent in Root/scope.","");var url=s.Endpoints.Trim().Replace("\"","");return await Command.Run("git.exe",$"clone -- \"{url}\" \"{Path.Combine(Environment.ExpandEnvironmentVariables(s.Root),RepoName(url))}\"",ct);}
if(id=="init"){if(string.IsNullOrWhiteSpace(s.Root))return new(false,"Configure Root/scope first.","");return await Command.Run("git.exe","init \""+Environment.ExpandEnvironmentVariables(s.Root)+"\"",ct);}
if(repo is null||!Directory.Exists(repo))return new(false,"Select a repository row first.","");
return id switch{
"status-report"=>await Report(repo,"status","status --short --branch",ct),
"log-report"=>await Report(repo,"commit-graph","log --graph --decorate --oneline --all -n 500",ct),
"diff-patch"=>await DiffReport(repo,ct),
"reflog-report"=>await Report(repo,"reflog","reflog --date=iso -n 500",ct),
"remote-report"=>await Report(repo,"remotes","remote -v",ct),
"tag-report"=>await Report(repo,"tags","for-each-ref refs/tags --format=\"%(refname:short) | %(objectname:short) | %(subject)\"",ct),
"worktree-report"=>await Report(repo,"worktrees","worktree list --porcelain",ct),
"submodule-report"=>await Report(repo,"submodules","submodule status --recursive",ct),
"fetch"=>await Git(repo,"fetch --all --prune",ct),
"remote-prune"=>await Git(repo,"remote prune origin",ct),
"pull"=>await Git(repo,"pull --ff-only",ct),
"push"=>await Git(repo,"push",ct),
"fsck"=>await Git(repo,"fsck --full",ct),
"maintenance"=>await Git(repo,"maintenance run",ct),
"gc"=>await Git(repo,"gc",ct),
"stash"=>await Git(repo,$"stash push --include-untracked -m \"GitForge {DateTime.Now:yyyy-MM-dd HH:mm:ss}\"",ct),
"stash-apply"=>await Git(repo,"stash apply",ct),
"stash-pop"=>await Git(repo,"stash pop",ct),
"bundle"=>await Bundle(repo,ct),
_=>new(false,"Unknown tool.","")};}
/// <summary>
/// The bundle name is the repository folder name with every character outside A-Z, a-z, 0-9, '.',
/// '_' and '-' replaced by '-', plus a yyyyMMdd-HHmmss stamp. Verification runs only after a
/// successful create, and the full path is returned in the message.
/// </summary>
static async Task<ToolResult> Bundle(string repo,CancellationToken ct){Directory.CreateDirectory(SettingsStore.DataDirectory);var file=Path.Combine(SettingsStore.DataDirectory,Regex.Replace(Path.GetFileName(repo),"[^A-Za-z0-9._-]","-")+"-"+DateTime.Now.ToString("yyyyMMdd-HHmmss")+".bundle");var c=await Git(repo,$"bundle create \"{file}\" --all",ct);if(!c.Success)return c;var v=await Git(repo,$"bundle verify \"{file}\"",ct);return v.Success?new(true,"Rescue bundle created and verified: "+file,v.Output):new(false,"Bundle was created but verification failed.",v.Output);}
/// <summary>
/// A failed git call is returned unchanged and writes no file. On success, the result's third value
/// is the report path rather than the git output.
/// </summary>
static async Task<ToolResult> Report(string repo,string name,string args,CancellationToken ct){var r=await Git(repo,args,ct);if(!r.Success)return r;var dir=Path.Combine(SettingsStore.DataDirectory,"Evidence");Directory.CreateDirectory(dir);var file=Path.Combine(dir,$"{Regex.Replace(Path.GetFileName(repo),"[^A-Za-z0-9._-]","-")}-{name}-{DateTime.Now:yyyyMMdd-HHmmss}.txt");File.WriteAllText(file,r.Output);return new(true,"Git "+name+" report exported.",file);}
/// <summary>
/// --binary keeps binary changes in the patch. Both diffs must succeed, and the file holds the
/// unstaged diff first, then the staged one.
/// </summary>
static async Task<ToolResult> DiffReport(string repo,CancellationToken ct){var unstaged=await Git(repo,"diff --binary",ct);var staged=await Git(repo,"diff --cached --binary",ct);if(!unstaged.Success||!staged.Success)return new(false,"Git could not produce the complete working diff.",unstaged.Output+staged.Output);var dir=Path.Combine(SettingsStore.DataDirectory,"Evidence");Directory.CreateDirectory(dir);var file=Path.Combine(dir,$"{Regex.Replace(Path.GetFileName(repo),"[^A-Za-z0-9._-]","-")}-working-{DateTime.Now:yyyyMMdd-HHmmss}.patch");File.WriteAllText(file,unstaged.Output+Environment.NewLine+staged.Output);return new(true,"Working diff patch exported without changing the repository.",file);}
/// <summary>
/// -C makes git run as if started inside the repository, so every query works without changing the
/// process's current directory.
/// </summary>
static Task<ToolResult> Git(string repo,string args,CancellationToken ct)=>Command.Run("git.exe","-C \""+repo+"\" "+args,ct);
/// <summary>
/// Breadth-first walk from the full root path. A folder with a .git directory or a .git file (as
/// linked worktrees and submodules use) is yielded and not descended, so repositories nested inside
/// it are not found. Folders at depth 7 are checked but not expanded, and unreadable folders are
/// skipped silently.
/// </summary>
static IEnumerable<string> FindRepos(string root){var q=new Queue<(string p,int d)>();q.Enqueue((Path.GetFullPath(root),0));while(q.Count>0){var (p,d)=q.Dequeue();if(Directory.Exists(Path.Combine(p,".git"))||File.Exists(Path.Combine(p,".git"))){yield return p;continue;}if(d>=7)continue;IEnumerable<string> dirs=Array.Empty<string>();try{dirs=Directory.EnumerateDirectories(p);}catch{}foreach(var c in dirs){var n=Path.GetFileName(c);if(!new[]{".git","node_modules","bin","obj","packages","vendor",".venv","AppData"}.Contains(n,StringComparer.OrdinalIgnoreCase))q.Enqueue((c,d+1));}}}
/// <summary>
/// Counts non-empty lines, optionally only those matching f; empty output gives 0.
/// </summary>
static int Count(string s,Func<string,bool>? f=null)=>f is null?s.Split('\n',StringSplitOptions.RemoveEmptyEntries).Length:s.Split('\n',StringSplitOptions.RemoveEmptyEntries).Count(f);
/// <summary>
/// For output "3\t5" this splits on whitespace and gives "behind 3 / ahead 5". Output with fewer
/// than two numbers is treated as no upstream.
/// </summary>
static string ParseAhead(string s){var parts=Regex.Split(s.Trim(),@"\s+");return parts.Length<2?"no upstream":"behind "+parts[0]+" / ahead "+parts[1];}
/// <summary>
/// Sizes above 1 GiB use GB; everything else uses MB with one decimal. For example, 78,643,200
/// bytes gives "75.0 MB".
/// </summary>
static string Fmt(long n)=>n>1073741824?$"{n/1073741824.0:0.0} GB":$"{n/1048576.0:0.0} MB";
/// <summary>
/// For "team/app.git/" the trailing slash is trimmed and the last segment is "app.git". The ".git"
/// suffix is dropped, leaving "app", and the result is sanitized like bundle names.
/// </summary>
static string RepoName(string u){var n=u.TrimEnd('/').Split('/').Last();if(n.EndsWith(".git",StringComparison.OrdinalIgnoreCase))n=n[..^4];return Regex.Replace(n,"[^A-Za-z0-9._-]","-");}
}
/// <summary>
/// Every file lives under one directory, which the GITFORGE_DATA environment variable can override;
/// bundles and the Evidence folder share it. Writes create the directory on demand.
/// </summary>
public static class SettingsStore
{static readonly string Dir=Environment.GetEnvironmentVariable("GITFORGE_DATA")??Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"VALDETIX Software","GitForge Ultimate");
static readonly string Settings=Path.Combine(Dir,"settings.json");
static readonly string History=Path.Combine(Dir,"history.json");
static readonly string SnapshotFile=Path.Combine(Dir,"snapshot.json");
public static string DataDirectory=>Dir;
/// <summary>
/// A missing, unreadable or null-deserializing settings file yields default settings instead of an
/// error.
/// </summary>
public static ForgeSettings Load(){try{return File.Exists(Settings)?JsonSerializer.Deserialize<ForgeSettings>(File.ReadAllText(Settings))??new():new();}catch{return new();} }
public static void Save(ForgeSettings s){Directory.CreateDirectory(Dir);File.WriteAllText(Settings,JsonSerializer.Serialize(s,new JsonSerializerOptions{WriteIndented=true}));}
public static List<ActionRecord> LoadHistory(){try{return File.Exists(History)?JsonSerializer.Deserialize<List<ActionRecord>>(File.ReadAllText(History))??new():new();}catch{return new();} }
/// <summary>
/// Reads, prepends and rewrites the whole file on every call, so history stays newest-first and is
/// capped at 1000 entries.
/// </summary>
public static void Add(ActionRecord a){var h=LoadHistory();h.Insert(0,a);if(h.Count>1000)h=h.Take(1000).ToList();Directory.CreateDirectory(Dir);File.WriteAllText(History,JsonSerializer.Serialize(h,new JsonSerializerOptions{WriteIndented=true}));}
/// <summary>
/// Overwrites the previous snapshot; only the latest scan is kept.
/// </summary>
public static void Snapshot(ScanSnapshot s){Directory.CreateDirectory(Dir);File.WriteAllText(SnapshotFile,JsonSerializer.Serialize(s,new JsonSerializerOptions{WriteIndented=true}));}
/// <summary>
/// Writes to the current user's Run key, quoting the executable path and adding --startup.
/// DeleteValue with false ignores a missing value, and a missing key makes both branches do
/// nothing.
/// </summary>
public static void SetStartup(bool on,string name){using var k=Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run",true);if(on)k?.SetValue(name,"\""+Environment.ProcessPath+"\" --startup");else k?.DeleteValue(name,false);}
}
public sealed class ResourcePetWindow:Window
{readonly Image image=new(){Width=150,Height=170,Stretch=Stretch.Uniform};readonly TextBlock status=new(){FontWeight=FontWeights.Bold,Foreground=Brushes.White,HorizontalAlignment=HorizontalAlignment.Center};
/// <summary>
/// Borderless, transparent, always-on-top window placed 22 px inside the bottom-right of the work
/// area. The panel bobs between -7 and 8 px every 1.2 s without end. Right-click only hides the
/// window, so it can be shown again without being rebuilt.
/// </summary>
public ResourcePetWindow(){Width=220;Height=235;WindowStyle=WindowStyle.None;AllowsTransparency=true;Background=Brushes.Transparent;Topmost=true;ShowInTaskbar=false;ResizeMode=ResizeMode.NoResize;var p=new StackPanel();p.Children.Add(image);p.Children.Add(status);Content=p;var wa=SystemParameters.WorkArea;Left=wa.Right-Width-22;Top=wa.Bottom-Height-22;var t=new TranslateTransform();p.RenderTransform=t;t.BeginAnimation(TranslateTransform.YProperty,new DoubleAnimation(-7,8,TimeSpan.FromMilliseconds(1200)){AutoReverse=true,RepeatBehavior=RepeatBehavior.Forever,EasingFunction=new SineEase()});MouseRightButtonUp+=(_,_)=>Hide();}
/// <summary>
/// Unknown names fall back to the default robot image. A failed image load is ignored and leaves
/// the previous image in place.
/// </summary>
public void SetCharacter(string name){var file=name switch{"Nova"=>"nova-poses.png","Skye"=>"skye-poses.png","Atlas"=>"atlas-poses.png","Teddy"=>"teddy-poses.png","Cyberfox"=>"cyberfox-poses.png","Branch Fox"=>"branch-fox.png",_=>""};var uri=file==""?"pack://application:,,,/Assets/PixelRobot/robot-idle.gif":"pack://application:,,,/Assets/ResourcePets/"+file;try{image.Source=new BitmapImage(new Uri(uri));}catch{}}
/// <summary>
/// Critical findings take priority over Review or Warning ones: one Critical and four Review
/// findings show "1 CRITICAL" in red, and only a snapshot with neither shows "ALL CLEAR" in green.
/// </summary>
public void Update(ScanSnapshot s){var critical=s.Findings.Count(x=>x.Risk=="Critical");var review=s.Findings.Count(x=>x.Risk is "Review" or "Warning");status.Text=critical>0?critical+" CRITICAL":review>0?review+" NEED REVIEW":"ALL CLEAR";status.Foreground=new SolidColorBrush(critical>0?Color.FromRgb(255,124,139):review>0?Color.FromRgb(255,180,84):Color.FromRgb(102,242,181));}}
