// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): a plain in-memory
// host, not a rebuilt Outlook. It holds the members the add-in and the example host call, under
// their real names; what only a host does (open the Options dialog) is marked as such.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderInbox = 6 }
    public enum OlItemType { olMailItem = 0 }
    public enum OlUserPropertyType { olText = 1 }
    public enum OlFolderDisplayMode { olFolderDisplayNormal = 0 }

    public delegate void ApplicationEvents_11_OptionsPagesAddEventHandler(PropertyPages Pages);
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_ActivateEventHandler();
    public delegate void ExplorerEvents_10_DeactivateEventHandler();
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_ViewSwitchEventHandler();
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
    public delegate void ExplorerEvents_10_BeforeViewSwitchEventHandler(object NewView, ref bool Cancel);
    public delegate void ExplorerEvents_10_BeforeFolderSwitchEventHandler(object NewFolder, ref bool Cancel);
    public delegate void ExplorerEvents_10_BeforeSizeEventHandler(ref bool Cancel);
    public delegate void ExplorerEvents_10_BeforeMoveEventHandler(ref bool Cancel);
    public delegate void ExplorerEvents_10_BeforeMinimizeEventHandler(ref bool Cancel);
    public delegate void ExplorerEvents_10_BeforeMaximizeEventHandler(ref bool Cancel);
    public delegate void ExplorerEvents_10_BeforeItemPasteEventHandler(ref object ClipboardContent, MAPIFolder Target, ref bool Cancel);
    public delegate void ExplorerEvents_10_BeforeItemCutEventHandler(ref bool Cancel);
    public delegate void ExplorerEvents_10_BeforeItemCopyEventHandler(ref bool Cancel);

    public interface PropertyPage
    {
        void Apply();
        bool Dirty { get; }
        void GetPageInfo(ref string HelpFile, ref int HelpContext);
    }

    public interface PropertyPageSite
    {
        void OnStatusChange();
    }

    public class Application
    {
        public Application()
        {
            Explorers = new Explorers();
            Session = new NameSpace();
        }

        public Explorers Explorers { get; private set; }
        public NameSpace Session { get; private set; }
        public event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;

        /// <summary>Host only: Tools > Options, which asks the add-ins for their pages.</summary>
        public PropertyPages OpenOptions()
        {
            PropertyPages pages = new PropertyPages();
            if (OptionsPagesAdd != null) OptionsPagesAdd(pages);
            return pages;
        }
    }

    public class NameSpace
    {
        private MAPIFolder inbox = new MAPIFolder();

        /// <summary>
        /// FolderType is ignored and every call returns the same folder, unlike Outlook, which
        /// returns the default folder of the type asked for.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return inbox;
        }
    }

    public class MAPIFolder
    {
        public MAPIFolder() { Items = new Items(); }
        public Items Items { get; private set; }
    }

    public class Items
    {
        internal List<MailItem> list = new List<MailItem>();
        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public int Count { get { return list.Count; } }
        public object this[object Index] { get { return list[(int)Index - 1]; } }

        /// <summary>A new item of this folder; it joins the folder, raising ItemAdd, when first saved.</summary>
        public object Add(object Type)
        {
            // Type is ignored and a MailItem always comes back, whereas Outlook creates an item of
            // the given type.
            return new MailItem(this);
        }

        internal void added(MailItem item)
        {
            list.Add(item);
            if (ItemAdd != null) ItemAdd(item);
        }
    }

    public class MailItem
    {
        private Items parent;
        private bool saved;

        internal MailItem(Items parent)
        {
            this.parent = parent;
            Attachments = new Attachments();
            UserProperties = new UserProperties();
            ReceivedTime = DateTime.Now;
        }

        public string Subject { get; set; }
        public string SenderName { get; set; }
        public DateTime ReceivedTime { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public Attachments Attachments { get; private set; }
        public UserProperties UserProperties { get; private set; }

        public void Save()
        {
            // Only the first Save does anything here, while Outlook saves again on each call.
            if (saved) return;
            saved = true;
            parent.added(this);
        }

        public void Delete()
        {
            // The item is only dropped from its folder's list, while Outlook moves a deleted mail
            // to Deleted Items.
            parent.list.Remove(this);
        }
    }

    public class Attachments
    {
        internal List<Attachment> list = new List<Attachment>();

        public int Count { get { return list.Count; } }
        public Attachment this[object Index] { get { return list[(int)Index - 1]; } }

        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            // Type, Position and DisplayName are ignored and the file is read into memory at once,
            // so FileName always comes from the path.
            Attachment a = new Attachment(this, (string)Source);
            list.Add(a);
            return a;
        }
    }

    public class Attachment
    {
        private Attachments parent;
        private byte[] data;

        internal Attachment(Attachments parent, string path)
        {
            this.parent = parent;
            data = File.ReadAllBytes(path);
            FileName = Path.GetFileName(path);
        }

        public string FileName { get; private set; }
        public int Size { get { return data.Length; } }
        public void SaveAsFile(string Path) { File.WriteAllBytes(Path, data); }
        public void Delete() { parent.list.Remove(this); }
    }

    public class UserProperties
    {
        internal List<UserProperty> list = new List<UserProperty>();

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            UserProperty p = new UserProperty(this, Name);
            list.Add(p);
            return p;
        }

        public UserProperty Find(string Name, object Custom = null)
        {
            return list.Find(p => p.Name == Name);
        }
    }

    public class UserProperty
    {
        private UserProperties parent;

        internal UserProperty(UserProperties parent, string name)
        {
            this.parent = parent;
            Name = name;
        }

        public string Name { get; private set; }
        public object Value { get; set; }
        public void Delete() { parent.list.Remove(this); }
    }

    public class PropertyPages
    {
        internal List<object> list = new List<object>();

        public int Count { get { return list.Count; } }
        public object this[object Index] { get { return list[(int)Index - 1]; } }
        /// <summary>
        /// Title is ignored here; Outlook shows it as the page's tab caption.
        /// </summary>
        public void Add(object Page, string Title) { list.Add(Page); }
    }

    public class Explorers
    {
        internal List<Explorer> list = new List<Explorer>();
        internal Explorer active;
        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public int Count { get { return list.Count; } }
        public Explorer this[object Index] { get { return list[(int)Index - 1]; } }

        public Explorer Add(object Folder, OlFolderDisplayMode DisplayMode = OlFolderDisplayMode.olFolderDisplayNormal)
        {
            // Folder and DisplayMode are ignored here, whereas Outlook opens the new explorer on
            // that folder in that mode.
            Explorer e = new Explorer(this);
            list.Add(e);
            if (NewExplorer != null) NewExplorer(e);
            return e;
        }
    }

    public class Selection
    {
        internal List<object> list = new List<object>();

        public int Count { get { return list.Count; } }
        public object this[object Index] { get { return list[(int)Index - 1]; } }
    }

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;
        event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        event ExplorerEvents_10_BeforeFolderSwitchEventHandler BeforeFolderSwitch;
        event ExplorerEvents_10_ViewSwitchEventHandler ViewSwitch;
        event ExplorerEvents_10_BeforeViewSwitchEventHandler BeforeViewSwitch;
        event ExplorerEvents_10_DeactivateEventHandler Deactivate;
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_CloseEventHandler Close;
        event ExplorerEvents_10_BeforeMaximizeEventHandler BeforeMaximize;
        event ExplorerEvents_10_BeforeMinimizeEventHandler BeforeMinimize;
        event ExplorerEvents_10_BeforeMoveEventHandler BeforeMove;
        event ExplorerEvents_10_BeforeSizeEventHandler BeforeSize;
        event ExplorerEvents_10_BeforeItemCopyEventHandler BeforeItemCopy;
        event ExplorerEvents_10_BeforeItemCutEventHandler BeforeItemCut;
        event ExplorerEvents_10_BeforeItemPasteEventHandler BeforeItemPaste;
    }

    public class Explorer : ExplorerEvents_10_Event
    {
        private Explorers parent;
        private ExplorerEvents_10_ActivateEventHandler activate;
        private ExplorerEvents_10_CloseEventHandler close;

        internal Explorer(Explorers parent)
        {
            this.parent = parent;
            Selection = new Selection();
            CommandBars = new Microsoft.Office.Core.CommandBars();
        }

        public Selection Selection { get; private set; }
        public Microsoft.Office.Core.CommandBars CommandBars { get; private set; }

        event ExplorerEvents_10_ActivateEventHandler ExplorerEvents_10_Event.Activate { add { activate += value; } remove { activate -= value; } }
        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close { add { close += value; } remove { close -= value; } }
        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        public event ExplorerEvents_10_BeforeFolderSwitchEventHandler BeforeFolderSwitch;
        public event ExplorerEvents_10_ViewSwitchEventHandler ViewSwitch;
        public event ExplorerEvents_10_BeforeViewSwitchEventHandler BeforeViewSwitch;
        public event ExplorerEvents_10_DeactivateEventHandler Deactivate;
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_BeforeMaximizeEventHandler BeforeMaximize;
        public event ExplorerEvents_10_BeforeMinimizeEventHandler BeforeMinimize;
        public event ExplorerEvents_10_BeforeMoveEventHandler BeforeMove;
        public event ExplorerEvents_10_BeforeSizeEventHandler BeforeSize;
        public event ExplorerEvents_10_BeforeItemCopyEventHandler BeforeItemCopy;
        public event ExplorerEvents_10_BeforeItemCutEventHandler BeforeItemCut;
        public event ExplorerEvents_10_BeforeItemPasteEventHandler BeforeItemPaste;

        /// <summary>Brings this explorer to the front; the one in front before is deactivated.</summary>
        public void Activate()
        {
            Explorer previous = parent.active;
            parent.active = this;
            if (previous != null && previous != this && previous.Deactivate != null) previous.Deactivate();
            if (activate != null) activate();
        }

        public void ClearSelection()
        {
            Selection.list.Clear();
            if (SelectionChange != null) SelectionChange();
        }

        public void AddToSelection(object Item)
        {
            Selection.list.Add(Item);
            if (SelectionChange != null) SelectionChange();
        }

        public void Close()
        {
            if (close != null) close();
            parent.list.Remove(this);
            if (parent.active == this) parent.active = null;
        }
    }
}
