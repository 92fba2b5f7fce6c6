/*
 * Builds the window that drives a product adapter. Values typed into the form become a
 * ForgeSettings object, which is passed to the adapter's scan and tool calls and saved through
 * SettingsStore. A scan fills the grid with findings and hands the same snapshot to the pet
 * window. Running a tool uses the selected tool and grid row, shows the result, appends an action
 * record and reloads the history list.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace GitForgeUltimate;
public static class App
{
/// <summary>
/// The summary window is created first, so MainWindow is set by hand; closing the main window then
/// shuts the program down and the summary window never keeps it alive.
/// </summary>
[STAThread]public static void Main(){var app=new Application{ShutdownMode=ShutdownMode.OnMainWindowClose};var pet=new ResourcePetWindow();var main=new MainWindow(new ProductAdapter(),pet);app.MainWindow=main;pet.Show();app.Run(main);}
}
/// <summary>
/// The cts field is replaced on every scan and is null until the first one, so Stop cancels only
/// the latest scan and does nothing before any scan has run.
/// </summary>
public sealed class MainWindow:Window
{readonly IProductAdapter adapter;readonly ResourcePetWindow pet;readonly TextBox root=new(){Width=260},endpoints=new(){Width=260},result=new(){IsReadOnly=true,TextWrapping=TextWrapping.Wrap,Height=90,VerticalScrollBarVisibility=ScrollBarVisibility.Auto};readonly ComboBox pets=new(){ItemsSource=new[]{"Robot","Nova","Skye","Atlas","Teddy","Cyberfox","Branch Fox"},Width=110};readonly CheckBox startup=new(){Content="Start with Windows",VerticalAlignment=VerticalAlignment.Center};readonly DataGrid grid=new(){IsReadOnly=true};readonly ListBox tools=new(){Height=260},history=new();readonly TextBlock error=new(){Foreground=Brushes.Red};CancellationTokenSource? cts;
public MainWindow(IProductAdapter a,ResourcePetWindow p){adapter=a;pet=p;Title=a.Product;Width=1200;Height=760;
// The saved settings are applied before the layout is built, so the pet shows the stored character
// from the start.
var s=SettingsStore.Load();root.Text=s.Root;endpoints.Text=s.Endpoints;pets.SelectedItem=s.Pet;startup.IsChecked=s.StartWithWindows;pet.SetCharacter(s.Pet);
var settings=Row(new Label{Content="Root/scope"},root,new Label{Content="Endpoints/lists"},endpoints,pets,startup,Button("Save",Save));
tools.ItemsSource=a.Tools.Select(t=>new ListBoxItem{Content=t.Title,ToolTip=t.Description,Tag=t}).ToList();
var side=new StackPanel{Width=330,Margin=new(8,0,0,0)};side.Children.Add(new Label{Content="Tools"});side.Children.Add(tools);side.Children.Add(Button("Run",RunTool));side.Children.Add(result);side.Children.Add(new Label{Content="History"});
var right=new DockPanel();DockPanel.SetDock(side,Dock.Top);right.Children.Add(side);right.Children.Add(history);
var top=new StackPanel();top.Children.Add(new TextBlock{Text=a.Brand,FontSize=24,FontWeight=FontWeights.Bold});top.Children.Add(new TextBlock{Text=a.Tagline});top.Children.Add(new GroupBox{Header="Settings",Content=settings});top.Children.Add(Row(Button("Scan",Scan),Button("Stop",()=>cts?.Cancel())));top.Children.Add(new TextBlock{Text=a.InventoryTitle,FontWeight=FontWeights.Bold});top.Children.Add(error);
var dock=new DockPanel{Margin=new(10)};DockPanel.SetDock(top,Dock.Top);DockPanel.SetDock(right,Dock.Right);dock.Children.Add(top);dock.Children.Add(right);dock.Children.Add(grid);Content=dock;LoadHistory();}
static StackPanel Row(params UIElement[] items){var r=new StackPanel{Orientation=Orientation.Horizontal,Margin=new(0,4,0,4)};foreach(var i in items)r.Children.Add(i);return r;}
static Button Button(string text,Action click){var b=new Button{Content=text,Padding=new(12,2,12,2),Margin=new(4,0,4,0)};b.Click+=(_,_)=>click();return b;}
/// <summary>
/// The form is read afresh on each call, so scans and tools use the values on screen even if Save
/// was never pressed. An unselected pet becomes Robot, and an unchecked startup box counts as
/// false.
/// </summary>
ForgeSettings Current()=>new(){Root=root.Text,Endpoints=endpoints.Text,Pet=pets.SelectedItem as string??"Robot",StartWithWindows=startup.IsChecked==true};
void Save(){var s=Current();SettingsStore.Save(s);SettingsStore.SetStartup(s.StartWithWindows,adapter.Product);pet.SetCharacter(s.Pet);}
/// <summary>
/// Each scan gets a new token source. A scan error is shown in red, and whatever findings came back
/// still fill the grid.
/// </summary>
async void Scan(){cts=new();error.Text="";var x=await adapter.ScanAsync(Current(),cts.Token);SettingsStore.Snapshot(x);grid.ItemsSource=x.Findings;error.Text=x.Error??"";pet.Update(x);pet.Show();}
/// <summary>
/// Tools marked Confirm run only after the user answers Yes. The grid row is null when nothing is
/// selected, and the history target then falls back to the root setting.
/// </summary>
async void RunTool(){if(tools.SelectedItem is not ListBoxItem{Tag:ToolSpec t})return;if(t.Confirm&&MessageBox.Show(this,t.Description+"\n\nContinue?",t.Title,MessageBoxButton.YesNo)!=MessageBoxResult.Yes)return;var s=Current();var row=(Finding)grid.SelectedItem;var r=await adapter.RunAsync(t.Id,row,s);result.Text=r.Message+Environment.NewLine+r.Output;SettingsStore.Add(new(DateTime.Now,t.Id,row?.Path??s.Root,r.Success,r.Message));LoadHistory();}
void LoadHistory()=>history.ItemsSource=SettingsStore.LoadHistory().Select(h=>$"{h.Time:g}  {h.Tool}  {(h.Success?"OK":"Failed")}  {h.Target}  {h.Message}").ToList();}
