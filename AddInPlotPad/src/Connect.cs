/*
 * Registers a .NET component on the Visual Studio toolbox when the add-in connects. OnConnection
 * keeps the host and add-in objects, then calls ToolboxExample, which finds the toolbox window,
 * adds a named tab, activates it and puts the component on it. The remaining lifecycle handlers
 * are empty.
 */
using System;
using Extensibility;
using EnvDTE;
using EnvDTE80;

namespace AddInPlotPad
{
    public class Connect : IDTExtensibility2
    {
        /// <summary>
        /// Set in OnConnection just before ToolboxExample runs with the same object.
        /// </summary>
        private DTE2 _applicationObject;
        private AddIn _addInInstance;

        public Connect()
        {
        }

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            _applicationObject = (DTE2)application;
            _addInInstance = (AddIn)addInInst;

            ToolboxExample(_applicationObject);
        }

        public void ToolboxExample(DTE2 dte)
        {
            ToolBox tbx = null;
            ToolBoxTabs tabs = null;
            ToolBoxTab2 tab = null;
            try
            {
                // Looks up the toolbox by its window-kind constant; a failed lookup or cast lands
                // in the catch.
                tbx = (ToolBox)dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox).Object;
                tabs = (ToolBoxTabs)tbx.ToolBoxTabs;
                // Any exception from here on is swallowed, so later steps, including adding the
                // item, are skipped without notice.
                tabs.Add("BelneFen");
                tabs.Item("BelneFen").Activate();
                tab = (ToolBoxTab2)tabs.Item("BelneFen");
                // The item is identified by its assembly-qualified type name and added in .NET
                // component format.
                tab.ToolBoxItems.Add("PlotPad", "BelneFen.PlotPad,PlotPad,Version=1.2.0.0,Culture=neutral,PublicKeyToken=c9f069270540909e,processorArchitecture=MSIL", vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This add-in removes neither the tab nor the item here.
        /// </summary>
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
        }

        public void OnAddInsUpdate(ref System.Array custom)
        {
        }
        public void OnStartupComplete(ref System.Array custom)
        {
        }
        public void OnBeginShutdown(ref System.Array custom)
        {
        }
    }
}
