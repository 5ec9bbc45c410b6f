/*
 * Connects the add-in twice through the in-memory toolbox, at startup and then after startup, and
 * checks that the toolbox ends with one active BelneFen tab holding one PlotPad item whose data is
 * the control's assembly-qualified type name.
 */
using System;
using AddInPlotPad;
using Extensibility;
using VisualStudioHost;
using Xunit;

namespace PlotPad.Tests
{
    /// <summary>The add-in, connected by the stand-in host.</summary>
    public class AddInTests
    {
        [Fact]
        public void ConnectionPutsPlotPadIntoAnActiveBelneFenTabOnce()
        {
            Toolbox toolbox = new Toolbox();
            Array custom = new object[0];
            new Connect().OnConnection(toolbox.Application(), ext_ConnectMode.ext_cm_Startup, null, ref custom);
            // The second connection must leave the toolbox exactly as the first one left it.
            new Connect().OnConnection(toolbox.Application(), ext_ConnectMode.ext_cm_AfterStartup, null, ref custom);

            ToolboxTab tab = Assert.Single(toolbox.Tabs);
            Assert.Equal("BelneFen", tab.Name);
            Assert.Same(tab, toolbox.Active);
            ToolboxItem item = Assert.Single(tab.Items);
            Assert.Equal("PlotPad", item.Name);
            Assert.Equal(typeof(BelneFen.PlotPad).FullName + "," + typeof(BelneFen.PlotPad).Assembly.GetName().Name + ",Version=1.2.0.0,Culture=neutral,PublicKeyToken=c9f069270540909e,processorArchitecture=MSIL", item.Data);
        }
    }
}
