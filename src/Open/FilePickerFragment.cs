using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Zalrorex.Open
{
    public delegate void FileSelectedEventHandler(object sender, string path);
    public delegate void CancelEventHandler(object sender);

    /// <summary>
    /// Lists the folders and files of external storage, starting in Zalrorex/Data. ".." goes up,
    /// a folder row goes into that folder and a file row raises FileSelected with its full path.
    /// </summary>
    public class FilePickerFragment : DialogFragment
    {
        public event FileSelectedEventHandler FileSelected;
        public event CancelEventHandler Cancel;

        private TextView txtFolder;
        private ListView listFiles;
        private List<string> rows = new List<string>();
        private string rootDir, currentDir;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.file_picker, container, false);
            txtFolder = view.FindViewById<TextView>(Resource.Id.txtFolder);
            listFiles = view.FindViewById<ListView>(Resource.Id.listFiles);
            listFiles.ItemClick += ListFiles_ItemClick;
            // This only raises Cancel and does not dismiss the dialog, so the subscriber has to
            // close it.
            view.FindViewById<Button>(Resource.Id.btnCancel).Click += (s, e) => Cancel?.Invoke(this);
            Dialog.SetTitle("Open file");

            // The root bounds navigation, because ".." is never offered at this folder.
            rootDir = Android.OS.Environment.ExternalStorageDirectory.Path;
            string dataDir = Path.Combine(rootDir, "Zalrorex/Data");
            // CreateDirectory also creates missing parents, so on a first run both Zalrorex and
            // Data are made.
            if (!Directory.Exists(dataDir))
            {
                Directory.CreateDirectory(dataDir);
            }
            ShowFolder(dataDir);
            return view;
        }

        /// <summary>
        /// Folders end with "/" and come before the files; the storage root has no ".." row.
        /// </summary>
        private void ShowFolder(string dir)
        {
            currentDir = dir;
            txtFolder.Text = dir;
            rows.Clear();
            // Full paths are compared so that a trailing separator or "." segment does not hide
            // the root.
            if (Path.GetFullPath(dir) != Path.GetFullPath(rootDir))
            {
                rows.Add("..");
            }
            // The trailing "/" is the marker that ListFiles_ItemClick uses to tell a folder from a
            // file.
            rows.AddRange(Directory.GetDirectories(dir).Select(d => Path.GetFileName(d) + "/").OrderBy(n => n));
            rows.AddRange(Directory.GetFiles(dir).Select(f => Path.GetFileName(f)).OrderBy(n => n));
            listFiles.Adapter = new ArrayAdapter<string>(Activity, Resource.Layout.file_picker_row, rows);
        }

        private void ListFiles_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            string row = rows[e.Position];
            if (row == "..")
            {
                // ".." is only listed below the root, so a parent always exists here.
                ShowFolder(Directory.GetParent(currentDir).FullName);
            }
            else if (row.EndsWith("/"))
            {
                // The "/" marker is stripped before joining, or the path would end in a separator.
                ShowFolder(Path.Combine(currentDir, row.TrimEnd('/')));
            }
            else
            {
                FileSelected?.Invoke(this, Path.Combine(currentDir, row));
            }
        }
    }
}
