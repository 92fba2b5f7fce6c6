/*
 * Checks that SettingsStore round-trips settings, falls back to defaults on unreadable JSON and
 * caps the history, all inside the temp data folder that Repo sets up.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using GitForgeUltimate;
using Xunit;
namespace GitForgeUltimate.Tests;
public class SettingsTests
{
[Fact]public void SavedSettingsLoadBackAndACorruptFileLoadsDefaults()
{SettingsStore.Save(new(){Root="/repos",Endpoints="/remote/app.git",Pet="Teddy",StartWithWindows=true});var s=SettingsStore.Load();Assert.Equal(("/repos","/remote/app.git","Teddy",true),(s.Root,s.Endpoints,s.Pet,s.StartWithWindows));
File.WriteAllText(Path.Combine(SettingsStore.DataDirectory,"settings.json"),"{not json");s=SettingsStore.Load();Assert.Equal(("","","Robot",false),(s.Root,s.Endpoints,s.Pet,s.StartWithWindows));}
[Fact]public void HistoryKeepsTheNewestThousandFirst()
{File.WriteAllText(Path.Combine(SettingsStore.DataDirectory,"history.json"),JsonSerializer.Serialize(Enumerable.Range(0,1000).Select(i=>new ActionRecord(DateTime.Now,"old"+i,"/r",true,"Completed."))));
// The file starts with old0 to old999. The two adds must come first, newest first, and the list is
// cut back to 1000, so old998 and old999 drop off and old997 ends the list.
SettingsStore.Add(new(DateTime.Now,"fetch","/r",false,"failed"));SettingsStore.Add(new(DateTime.Now,"push","/r",true,"Completed."));var h=SettingsStore.LoadHistory();
Assert.Equal(1000,h.Count);Assert.Equal(new[]{"push","fetch","old0"},h.Take(3).Select(x=>x.Tool));Assert.Equal("old997",h[^1].Tool);}
}
