// Stand-in for Visual Studio's toolbox: tabs and items kept in memory, reached from a DTE2
// through Windows, Window, ToolBox, ToolBoxTabs, ToolBoxTab2 and ToolBoxItems.
using System;
using System.Collections.Generic;
using EnvDTE;
using EnvDTE80;

namespace VisualStudioHost
{
    public class ToolboxItem
    {
        public string Name;
        public object Data;
        public vsToolBoxItemFormat Format;
    }

    public class ToolboxTab
    {
        public string Name;
        public readonly List<ToolboxItem> Items = new List<ToolboxItem>();
    }

    public class Toolbox
    {
        public readonly List<ToolboxTab> Tabs = new List<ToolboxTab>();
        public ToolboxTab Active;

        /// <summary>The application object that the host hands to an add-in.</summary>
        public DTE2 Application()
        {
            return Automation.Make<DTE2>(delegate(string member, object[] args)
            {
                if (member == "get_Windows") return Automation.Make<Windows>(WindowsAnswer);
                throw Automation.Unknown(member);
            });
        }

        private object WindowsAnswer(string member, object[] args)
        {
            // Only the toolbox window kind is answered here, and any other argument throws, while
            // Visual Studio's Windows.Item returns the window that was asked for.
            if (member == "Item" && Constants.vsWindowKindToolbox.Equals(args[0]))
                return Automation.Make<Window>(delegate(string m, object[] a)
                {
                    if (m == "get_Object") return Automation.Make<ToolBox>(ToolBoxAnswer);
                    throw Automation.Unknown(m);
                });
            throw Automation.Unknown(member);
        }

        private object ToolBoxAnswer(string member, object[] args)
        {
            if (member == "get_ToolBoxTabs") return Automation.Make<ToolBoxTabs>(TabsAnswer);
            throw Automation.Unknown(member);
        }

        private object TabsAnswer(string member, object[] args)
        {
            switch (member)
            {
                case "Add":
                    if (Find(args[0]) != null) throw new ArgumentException("The toolbox already has a tab " + args[0] + ".");
                    ToolboxTab tab = new ToolboxTab();
                    tab.Name = (string)args[0];
                    Tabs.Add(tab);
                    return Tab(tab);
                case "Item":
                    ToolboxTab found = Find(args[0]);
                    if (found == null) throw new ArgumentException("The toolbox has no tab " + args[0] + ".");
                    return Tab(found);
            }
            throw Automation.Unknown(member);
        }

        private ToolboxTab Find(object name)
        {
            return Tabs.Find(delegate(ToolboxTab t) { return t.Name == (string)name; });
        }

        private ToolBoxTab2 Tab(ToolboxTab tab)
        {
            return Automation.Make<ToolBoxTab2>(delegate(string member, object[] args)
            {
                switch (member)
                {
                    case "Activate": Active = tab; return null;
                    case "get_ToolBoxItems": return Automation.Make<ToolBoxItems>(delegate(string m, object[] a)
                    {
                        if (m == "Add")
                        {
                            ToolboxItem item = new ToolboxItem();
                            item.Name = (string)a[0];
                            item.Data = a[1];
                            item.Format = (vsToolBoxItemFormat)a[2];
                            tab.Items.Add(item);
                            // Returns null here, where EnvDTE's ToolBoxItems.Add returns the new
                            // ToolBoxItem.
                            return null;
                        }
                        throw Automation.Unknown(m);
                    });
                }
                throw Automation.Unknown(member);
            });
        }

        public void Print()
        {
            foreach (ToolboxTab tab in Tabs)
            {
                Console.WriteLine("Tab " + tab.Name + (tab == Active ? " (active)" : ""));
                foreach (ToolboxItem item in tab.Items)
                    Console.WriteLine("  " + item.Name + ": " + item.Data + " [" + item.Format + "]");
            }
        }
    }
}
