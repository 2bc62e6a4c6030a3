// Stand-in for Office's command bars (Microsoft.Office.Core), as an in-memory host gives them:
// the members the add-in and the example host call, under their real names.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoBarPosition { msoBarTop = 1, msoBarBottom = 3 }
    public enum MsoControlType { msoControlButton = 1 }
    public enum MsoButtonStyle { msoButtonIconAndCaption = 3 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars
    {
        internal List<CommandBar> list = new List<CommandBar>();

        public int Count { get { return list.Count; } }

        public CommandBar this[object Index]
        {
            get { return Index is string ? list.Find(b => b.Name == (string)Index) : list[(int)Index - 1]; }
        }

        /// <summary>
        /// MenuBar and Temporary are ignored here, so the bar stays until Delete, whereas Office
        /// drops a temporary bar when it closes.
        /// </summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar(this, (string)Name);
            if (Position is MsoBarPosition) bar.Position = (MsoBarPosition)Position;
            list.Add(bar);
            return bar;
        }

        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible)
        {
            foreach (CommandBar bar in list)
                foreach (CommandBarControl c in bar.Controls.list)
                    if (c.Tag == (string)Tag) return c;
            return null;
        }
    }

    public class CommandBar
    {
        private CommandBars parent;

        internal CommandBar(CommandBars parent, string name)
        {
            this.parent = parent;
            Name = name;
            Controls = new CommandBarControls();
            Position = MsoBarPosition.msoBarTop;
        }

        public string Name { get; private set; }
        public CommandBarControls Controls { get; private set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public bool Visible { get; set; }
        public MsoBarPosition Position { get; set; }
        public int RowIndex { get; set; }
        public void Delete() { parent.list.Remove(this); }
    }

    public class CommandBarControls
    {
        internal List<CommandBarControl> list = new List<CommandBarControl>();

        public int Count { get { return list.Count; } }
        public CommandBarControl this[object Index] { get { return list[(int)Index - 1]; } }

        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            // Type and Before are ignored: this stub always appends a CommandBarButton, whereas
            // Office creates the control type asked for and inserts it before Before.
            CommandBarControl c = new CommandBarButton();
            list.Add(c);
            return c;
        }
    }

    public class CommandBarControl
    {
        public string Caption { get; set; }
        public string Tag { get; set; }
        public virtual void Execute() { }
    }

    public class CommandBarButton : CommandBarControl
    {
        public int FaceId { get; set; }
        public MsoButtonStyle Style { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>Runs the button as a click would, raising Click.</summary>
        public override void Execute()
        {
            bool cancel = false;
            if (Click != null) Click(this, ref cancel);
        }
    }
}
