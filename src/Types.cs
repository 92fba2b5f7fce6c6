using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace GitForgeUltimate;
public interface IProductAdapter{string Product{get;}string Brand{get;}string Tagline{get;}string InventoryTitle{get;}IReadOnlyList<ToolSpec> Tools{get;}Task<ScanSnapshot> ScanAsync(ForgeSettings s,CancellationToken ct=default);Task<ToolResult> RunAsync(string id,Finding t,ForgeSettings s,CancellationToken ct=default);}
/// <summary>
/// Confirm marks a tool that changes the repository or files, so the user is asked first.
/// </summary>
public sealed record ToolSpec(string Id,string Title,string Description,bool Confirm);
public sealed record Finding(string Category,string Item,string Status,string Value,string Detail,string Path,string Risk);
public sealed class ScanSnapshot{public List<Finding> Findings{get;set;}=[];public string? Error{get;set;}}
public sealed record ToolResult(bool Success,string Message,string Output);
public sealed class ForgeSettings{public string Root{get;set;}="";public string Endpoints{get;set;}="";public string Pet{get;set;}="Robot";public bool StartWithWindows{get;set;}}
public sealed record ActionRecord(DateTime Time,string Tool,string Target,bool Success,string Message);
public static class Command
{
/// <summary>
/// Starts the program directly and reads both streams at once so neither blocks. Cancellation kills
/// the process and is rethrown; a program that cannot start gives a failed result with its message.
/// </summary>
public static async Task<ToolResult> Run(string file,string args,CancellationToken ct){Process p;try{p=Process.Start(new ProcessStartInfo(file,args){UseShellExecute=false,CreateNoWindow=true,RedirectStandardOutput=true,RedirectStandardError=true,StandardOutputEncoding=Encoding.UTF8,StandardErrorEncoding=Encoding.UTF8})!;}catch(Exception ex){return new(false,ex.Message,"");}
using(p){var o=p.StandardOutput.ReadToEndAsync();var e=p.StandardError.ReadToEndAsync();try{await p.WaitForExitAsync(ct);}catch(OperationCanceledException){p.Kill(true);throw;}var err=(await e).Trim();return new(p.ExitCode==0,err!=""?err:p.ExitCode==0?"Completed.":$"Exit code {p.ExitCode}.",await o);}}
}
