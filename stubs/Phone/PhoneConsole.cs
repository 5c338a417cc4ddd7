// The stand-in phone's console: starts the app as Android would, takes the user's typed commands
// and prints the screen after each. Not Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.StandIn;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;

namespace Zalrorex.Phone
{
    public class PhoneConsole
    {
        Dictionary<string, DateTime> files = new Dictionary<string, DateTime>();

        public static void Main(string[] args)
        {
            var phone = new PhoneConsole();
            Console.Write(phone.Start());
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                Console.Write(phone.Do(line));
            }
        }

        public bool Closed => Android.StandIn.Phone.Exited || Android.StandIn.Phone.Stack.Count == 0;

        /// <summary>Boots the app: its Application class, then its launcher activity.</summary>
        public string Start(string storage = null)
        {
            storage ??= System.Environment.GetEnvironmentVariable("PHONE_STORAGE");
            if (!string.IsNullOrEmpty(storage)) Android.StandIn.Phone.Storage = Path.GetFullPath(storage);
            Snapshot();
            Android.StandIn.Phone.Boot(typeof(Resource).Assembly);
            return Settle();
        }

        /// <summary>Runs one typed command and returns what the phone then shows.</summary>
        public string Do(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string arg = words.Length > 1 ? words[1] : "", rest = words.Length > 2 ? words[2] : "";
            string error = null;
            switch (words[0])
            {
                case "screen": break;
                case "wait": System.Threading.Thread.Sleep(int.Parse(arg)); break;
                case "nfc": NfcField.Hold(arg); break;
                case "ble": if (arg == "off") BleRadio.RemoveAll(); else BleRadio.Add(arg); break;
                default:
                    try { Android.StandIn.Phone.Run(() => error = Act(words[0], arg, (arg + " " + rest).Trim(), rest)); }
                    catch (System.Reflection.TargetInvocationException e) { error = "CRASH: " + e.InnerException; }
                    break;
            }
            return (error != null ? "! " + error + "\n" : "") + Settle();
        }

        string Act(string command, string arg, string args, string rest)
        {
            var dialog = Android.StandIn.Phone.Dialogs.LastOrDefault();
            var activity = Android.StandIn.Phone.Foreground;
            switch (command)
            {
                case "back":
                    // Android ignores the back key on a dialog that can't be cancelled; here the
                    // command reports it instead, and the dialog stays open.
                    if (dialog != null) { if (dialog.IsCancelable) dialog.Cancel(); else return "the dialog can't be cancelled"; }
                    else activity?.OnBackPressed();
                    return null;
                case "menu":
                    var item = ActivityManager.MenuOf(activity).FirstOrDefault(i => IdName(i.ItemId) == arg || i.TitleFormatted == args);
                    if (item == null || !item.IsVisible) return "no menu item " + args;
                    activity.OnOptionsItemSelected(item);
                    return null;
                case "tap":
                case "check":
                    if (dialog != null && dialog.Buttons.FirstOrDefault(b => b.Text == args) is var button && button.Text != null) { button.Press(); return null; }
                    if (dialog == null && activity?.ContentView?.Descendants().OfType<NavigationView>().FirstOrDefault(n => n.Menu.Items.Any(i => IdName(i.ItemId) == arg)) is NavigationView nav)
                    {
                        nav.Select(nav.Menu.Items.First(i => IdName(i.ItemId) == arg).ItemId);
                        return null;
                    }
                    var view = Find(dialog, activity, args);
                    if (view == null) return "nothing to tap: " + args;
                    if (view is CompoundButton cb) cb.Toggle();
                    view.PerformClick();
                    return null;
                case "type":
                    if (!(Find(dialog, activity, arg) is TextView field)) return "no field " + arg;
                    field.Text = "";
                    field.Type(rest);
                    return null;
                case "pick":
                    if (dialog is DatePickerDialog dp) { var d = DateTime.Parse(rest); dialog.Dismiss(); dp.Picked(d.Year, d.Month - 1, d.Day); return null; }
                    if (dialog is TimePickerDialog tp) { var t = TimeSpan.Parse(rest); dialog.Dismiss(); tp.Picked(t.Hours, t.Minutes); return null; }
                    if (!(Find(dialog, activity, arg) is AdapterView list)) return "no list " + arg;
                    int row = Enumerable.Range(0, list.Count).FirstOrDefault(i => list.GetItemAtPosition(i)?.ToString() == rest, -1);
                    if (row < 0) row = Enumerable.Range(0, list.Count).FirstOrDefault(i => list.GetItemAtPosition(i)?.ToString().Contains(rest) == true, -1);
                    if (row < 0 && int.TryParse(rest, out int n)) row = n - 1;
                    if (row < 0 || row >= list.Count) return "no item " + rest;
                    if (list is Spinner spinner) spinner.SetSelection(row); else list.PerformItemClick(row);
                    return null;
                default:
                    return "unknown command " + command;
            }
        }

        static View Find(Dialog dialog, Activity activity, string idOrText)
        {
            var root = dialog != null ? dialog.Content : activity?.ContentView;
            var views = root?.Descendants().Where(v => Shown(v, root)).ToList() ?? new List<View>();
            return views.FirstOrDefault(v => v.Id != -1 && IdName(v.Id) == idOrText)
                ?? views.FirstOrDefault(v => v is TextView t && t.Text == idOrText);
        }

        static bool Shown(View v, View root)
        {
            for (; v != null; v = v.Parent) if (v.Visibility != ViewStates.Visible) return false;
            return true;
        }

        static string IdName(int id)
        {
            try { return Android.StandIn.Phone.ResourceName("Id", id); } catch (InvalidOperationException) { return "#" + id; }
        }

        /// <summary>Waits for the app to settle, then prints what happened and the screen.</summary>
        string Settle()
        {
            Android.StandIn.Phone.WaitIdle();
            var sb = new StringBuilder();
            foreach (var line in Android.StandIn.Phone.TakeOutput()) sb.AppendLine("  " + line);
            foreach (var f in Changed()) sb.AppendLine("  file written: " + f);
            Android.StandIn.Phone.Run(() => Screen(sb));
            return sb.ToString();
        }

        void Screen(StringBuilder sb)
        {
            var activity = Android.StandIn.Phone.Foreground;
            if (activity == null) { sb.AppendLine("(no screen)"); return; }
            sb.AppendLine($"== {activity.GetType().Name} \"{activity.Title}\" ==");
            if (activity.ContentView != null) Describe(activity.ContentView, 1, sb);
            var menu = ActivityManager.MenuOf(activity).Where(i => i.IsVisible).ToList();
            if (menu.Count > 0) sb.AppendLine("  menu: " + string.Join(", ", menu.Select(i => $"{IdName(i.ItemId)} \"{i.TitleFormatted}\"")));
            foreach (var d in Android.StandIn.Phone.Dialogs.ToList())
            {
                sb.AppendLine($"  [dialog] {d.TitleText} | {d.MessageText}" + (d.Buttons.Count > 0 ? "  buttons: " + string.Join(", ", d.Buttons.Select(b => b.Text)) : ""));
                if (d.Content != null) Describe(d.Content, 2, sb);
            }
        }

        static void Describe(View v, int depth, StringBuilder sb)
        {
            if (v.Visibility != ViewStates.Visible) return;
            string id = v.Id != -1 ? IdName(v.Id) + " " : "";
            string state = v.Describe();
            if (id.Length > 0 || state.Length > 0) sb.AppendLine(new string(' ', depth * 2) + id + v.GetType().Name + " " + state);
            if (v is ListView list)
                foreach (var row in list.Rows())
                    sb.AppendLine(new string(' ', depth * 2 + 2) + "- " + string.Join(" | ", row.Descendants().OfType<TextView>().Where(t => Shown(t, row)).Select(t => t.Text)));
            else if (v is ViewGroup g)
                foreach (var c in g.Children) Describe(c, depth + 1, sb);
        }

        void Snapshot() => files = Directory.Exists(Android.StandIn.Phone.Storage)
            ? Directory.GetFiles(Android.StandIn.Phone.Storage, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.GetLastWriteTimeUtc)
            : new Dictionary<string, DateTime>();

        IEnumerable<string> Changed()
        {
            var before = files;
            Snapshot();
            return files.Where(f => !before.TryGetValue(f.Key, out var t) || t != f.Value).Select(f => f.Key).ToList();
        }
    }
}
