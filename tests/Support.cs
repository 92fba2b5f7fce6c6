using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GitForgeUltimate;
using Xunit;
namespace GitForgeUltimate.Tests;
/// <summary>
/// Before any test touches SettingsStore, the data folder moves to a temp folder and the current
/// folder leaves the checkout, so a git call that only works inside a repository fails here too.
/// </summary>
static class Repo
{[ModuleInitializer]internal static void Setup(){Environment.SetEnvironmentVariable("GITFORGE_DATA",Temp());Environment.CurrentDirectory=Temp();}
public static string Temp(){var d=Path.Combine(Path.GetTempPath(),"gitforge-test-"+Guid.NewGuid().ToString("N"));Directory.CreateDirectory(d);return d;}
public static string Git(string dir,string args){var r=Command.Run("git.exe","-C \""+dir+"\" "+args,default).GetAwaiter().GetResult();Assert.True(r.Success,args+": "+r.Message);return r.Output.Trim();}
public static string Init(string dir){Directory.CreateDirectory(dir);Git(dir,"init -b main");Git(dir,"config user.name Tester");Git(dir,"config user.email tester@example.invalid");return dir;}
public static void Commit(string dir,string file,string text="x"){File.WriteAllText(Path.Combine(dir,file),text);Git(dir,"add -A");Git(dir,"commit -m \"add "+file+"\"");}
/// <summary>A bare remote.git beside a clone of it with one pushed commit on main.</summary>
public static (string remote,string clone) Tracked(string parent,string name){var remote=Path.Combine(Temp(),"remote.git");Directory.CreateDirectory(remote);Git(remote,"init --bare -b main");var clone=Init(Path.Combine(parent,name));Git(clone,$"remote add origin \"{remote}\"");Commit(clone,"a.txt");Git(clone,"push -u origin main");return (remote,clone);}
/// <summary>A second clone of the remote, with its own identity, standing for another user.</summary>
public static string Clone(string remote){var d=Path.Combine(Temp(),"other");Git(Temp(),$"clone -c user.name=Tester -c user.email=tester@example.invalid \"{remote}\" \"{d}\"");return d;}
public static async Task<Finding[]> Scan(string root)=>(await new ProductAdapter().ScanAsync(new(){Root=root})).Findings.ToArray();
}
