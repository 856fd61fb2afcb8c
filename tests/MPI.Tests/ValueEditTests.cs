/*
 * Drives the shared main window through live values, parameter editing, master reset and the user
 * level dialog. It selects tree nodes by path and calls the tree's select handler, clicks buttons
 * of the parameter panel, and calls the panel's private key, input and slider handlers by
 * reflection. It then polls the panel's shown strings until the expected value and edit state
 * appear. Handlers that open modal boxes are started with BeginInvoke, so the UI thread can wait
 * in the box while the test thread finds and answers it. Dispose closes edit mode and returns to
 * Monitoring.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MPI.Tests
{
    /// <summary>
    /// Live values, parameter editing, master reset and user level, through the main window and its controls
    /// against the stand-in nodes: node 1 Gauge, node 2 Power (rectifier), node 0 the PC node.
    /// Every test leaves the program at Monitoring level with edit mode closed (Dispose).
    /// </summary>
    [Collection("Program")]
    public class ValueEditTests : IDisposable
    {
        /// <summary>
        /// These flags reach the private instance handlers of UserControlParameter.
        /// </summary>
        private const BindingFlags cnPrivate = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// This tree path only exists at higher user levels, so tests that use it first switch to
        /// Setup.
        /// </summary>
        private static readonly string[] cnThicknessMin = { "Gauge", "Coating gauge", "Coating thickness", "Thickness min" };
        private readonly ProgramFixture m_program;
        public ValueEditTests(ProgramFixture program) { m_program = program; }

        #region Tests
        /// <summary>
        /// The theory runs once for each InlineData row: a Power rectifier value and a PC-node
        /// value.
        /// </summary>
        [Theory]
        [InlineData("Power", "Rectifier", "Output current", "A", "Sim. self-timed")]   // source value on the PC node
        [InlineData("PC", "MPI PC node", "Simulator value", "%", "Simulator value")]  // answered by the library
        public void ValueShowsProcessAndSourceValueAndRefreshes(string device, string module, string value, string unit, string source)
        {
            // Reconnect makes the program scan the nodes again before the value is selected.
            m_program.Ui(() => ((ToolStripItem)m_program.Get("reconnectToolStripMenuItem")).PerformClick());   // no profiles known yet
            Select(device, module, value);
            var process = ValueDef("userControlValueDef_ProcessValue");
            var sourceDef = ValueDef("userControlValueDef_SourceValue");
            // Waits until both value controls show a non-empty value. The failure message contains
            // both controls' texts.
            Assert.True(m_program.WaitFor(() => process.M_strValue != "" && sourceDef.M_strValue != ""), "no values shown: " + m_program.Ui(() => process + " / " + sourceDef));
            m_program.Ui(() =>
            {
                Assert.Equal(value, process.M_strName);
                Assert.Equal(unit, process.M_strUnit);
                // The value must be a decimal with a fraction, for example "12.5" or "-0.3".
                Assert.Matches(@"^-?\d+\.\d+$", process.M_strValue);
                Assert.Contains(process.M_strValueStatus, new[] { "Ok", "Out of Specification", "no Media", "Fail" });
                Assert.Equal(source, sourceDef.M_strName);
                // The help box text has to start with the value's name.
                Assert.StartsWith(value, ((Control)m_program.Get("txtHelp")).Text);
                // The value is cleared on the UI thread, so a non-empty value afterwards shows
                // that a later refresh wrote it.
                process.M_strValue = "";
            });
            Assert.True(m_program.WaitFor(() => process.M_strValue != ""), "the value is not refreshed");
        }

        [Fact]
        public void ParameterShowsNameValueBordersAndSlider()
        {
            Select("Gauge", "Coating gauge", "(#)", "Operating time");
            WaitParameter("Operating time");
            m_program.Ui(() =>
            {
                // A value such as "12.3 h" is expected: digits, one decimal place and the unit.
                Assert.Matches(@"^\d+\.\d h$", Parameter.M_strParameterCurrentValue);
                Assert.Equal("0.0 h", Parameter.M_strParameterMin);
                Assert.Equal("6553.5 h", Parameter.M_strParameterMax);
                var slider = (TrackBar)Control(Parameter, "trackBarSlider");
                Assert.True(slider.Visible);
                // The slider covers 65535 steps between the borders 0.0 h and 6553.5 h, which is
                // 0.1 h per step (65535 × 0.1 = 6553.5).
                Assert.Equal(65535, slider.Maximum);
                Assert.False(Control(Parameter, "btnEdit").Enabled);    // read only
            });
        }

        [Fact]
        public void TextListParameterShowsTheTextOfItsEntry()
        {
            Select("PC", "MPI PC node", "(#)", "Language");
            WaitParameter("Language");
            m_program.Ui(() =>
            {
                Assert.Equal("English", Parameter.M_strParameterCurrentValue);
                // A text-list parameter hides the max border and the slider.
                Assert.False(Control(Parameter, "lblParameterMax").Visible);
                Assert.False(Control(Parameter, "trackBarSlider").Visible);
            });
            Edit();
            // Up moves to the next entry, from English to German. Escape then leaves edit mode and
            // shows the stored English again.
            Press("btnUp");
            WaitValue("German");
            Key(Keys.Escape);
            WaitValue("English", false);
        }

        [Fact]
        public void AnotherParameterCanBeSelectedAfterAnEdit()
        {
            Select("PC", "MPI PC node", "(#)", "Language");
            WaitParameter("Language");
            Edit();
            Key(Keys.Escape);
            WaitValue("English", false);
            Select("Gauge", "Coating gauge", "(#)", "Operating time");
            WaitParameter("Operating time");
            Assert.Equal("Operating time", m_program.Ui(() => Tree.SelectedNode.Text));
        }

        [Fact]
        public void EditLocksTheTreeAndUpDownStepTheValue()
        {
            // Thickness min can only be edited at Setup, which is reached with the password
            // "2222".
            SetLevel(EnumModeLevel.Setup, "2222");
            Select(cnThicknessMin);
            WaitParameter("Thickness min");
            // Number keeps the part before the space, so "20.0 um" gives 20.0.
            double stored = Number(m_program.Ui(() => Parameter.M_strParameterCurrentValue));
            Edit();
            m_program.Ui(() =>
            {
                // While edit mode is open, the tree and the Extras menu are disabled and the edit
                // timeout timer is running.
                Assert.False(((Control)m_program.Get("treeViewNew")).Enabled);
                Assert.False(((ToolStripMenuItem)m_program.Get("mnExtras")).Enabled);
                Assert.True(((Timer)m_program.Get("tm_EditTimeout")).Enabled);
            });
            Press("btnUp");
            // One Up step adds 0.1 um, and "0.0" formatting turns 20.0 + 0.1 into "20.1 um".
            WaitValue(string.Format("{0:0.0} um", stored + 0.1));
            Press("btnDown");
            WaitValue(string.Format("{0:0.0} um", stored));
        }

        [Fact]
        public void UpAndDownWithoutAParameterDoNothing()
        {
            // Clear leaves the panel without a parameter. The test passes when both handlers
            // return without throwing.
            m_program.Ui(() => Parameter.Clear("test"));     // Tag null
            m_program.Call("btnUp", Parameter, EventArgs.Empty);
            m_program.Call("btnDown", Parameter, EventArgs.Empty);
        }

        [Fact]
        public void TypedValueAndSliderSetTheValue()
        {
            SetLevel(EnumModeLevel.Setup, "2222");
            Select(cnThicknessMin);
            WaitParameter("Thickness min");
            Edit();
            // Input writes the text and calls the KeyDown handler with Enter, as pressing Enter
            // does.
            Input("20.5");
            WaitValue("20.5 um");
            m_program.Ui(() =>
            {
                var slider = (TrackBar)Control(Parameter, "trackBarSlider");
                // Raw slider position 300 shows as "30.0" at 0.1 per step. Scroll only fills the
                // input box, and MouseUp applies the value, which the panel then shows.
                slider.Value = 300;
                typeof(UserControlParameter).GetMethod("trackBarSlider_Scroll", cnPrivate).Invoke(Parameter, new object[] { slider, EventArgs.Empty });
                Assert.Equal("30.0", Control(Parameter, "txtParameterUserInput").Text);
                typeof(UserControlParameter).GetMethod("trackBarSlider_MouseUp", cnPrivate).Invoke(Parameter,
                    new object[] { slider, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
            });
            WaitValue("30.0 um");
        }

        [Fact]
        public void ValueOutsideTheBordersIsRefused()
        {
            SetLevel(EnumModeLevel.Setup, "2222");
            Select(cnThicknessMin);
            WaitParameter("Thickness min");
            Edit();
            Input("150");
            // 150 lies above the 100.0 um upper border, and the panel must show the border value
            // instead.
            WaitValue("100.0 um");      // upper border
            Assert.Equal(1000u, m_program.Get("m_uEditTimeOut_PrmData"));     // sent: 1000, not 1500
        }

        [Fact]
        public void SaveSendsTheValueAndShowsTheNodesReply()
        {
            // Current limit can be saved at Adjust, which is reached with the password "1111".
            SetLevel(EnumModeLevel.Adjust, "1111");
            Select("Power", "Rectifier", "Output current", "Current limit");
            WaitParameter("Current limit");
            double stored = Number(m_program.Ui(() => Parameter.M_strParameterCurrentValue));
            Edit();
            Press("btnUp");
            string changed = string.Format("{0:0.0} A", stored + 0.1);
            WaitValue(changed);
            // F11 saves. Waiting with edit mode false shows that the changed value stays after the
            // save, and the tree is enabled again.
            Key(Keys.F11);
            WaitValue(changed, false);
            Assert.True(m_program.Ui(() => ((Control)m_program.Get("treeViewNew")).Enabled));
            Edit();
            // The second edit steps back down and saves, so the node keeps its old value for later
            // tests.
            Press("btnDown");
            WaitValue(string.Format("{0:0.0} A", stored));
            Key(Keys.F11);
            WaitValue(string.Format("{0:0.0} A", stored), false);
        }

        [Fact]
        public void SaveAsksFirstWhenThePcNodesConfirmParameterSaysSo()
        {
            SetLevel(EnumModeLevel.Adjust, "1111");
            Select("PC", "MPI PC node", "(#)", "Confirm");
            WaitParameter("Confirm");
            Edit();
            Press("btnUp");
            WaitValue("No");
            Key(Keys.F11);              // Confirm was "Yes" (0): saved without a question
            WaitValue("No", false);
            Edit();
            Press("btnDown");
            WaitValue("Yes");
            // Confirm is now stored as "No", so this save asks first. Key returns at once while
            // the handler waits in the message box.
            IAsyncResult save = Key(Keys.F11);
            // Answer also requires the question's label to fit inside its box.
            Answer("Do you want to save the changes?", DialogResult.Yes);
            Assert.True(save.AsyncWaitHandle.WaitOne(30000));
            WaitValue("Yes", false);
        }

        [Fact]
        public void DefaultAndSourceFetchTheirValuesOnThePcNode()
        {
            // Sim. overrange can only be edited at Calibration, which is reached with the password
            // "3333".
            SetLevel(EnumModeLevel.Calibration, "3333");
            Select("PC", "MPI PC node", "Simulator value", "Sim. overrange");
            WaitParameter("Sim. overrange");
            // The simulator's NumericUpDown sits inside userControlValueSimulator1 and is found by
            // name.
            var simulator = (NumericUpDown)Control((Control)m_program.Get("userControlValueSimulator1"), "numericUpDownValue");
            decimal old = m_program.Ui(() => simulator.Value);
            try
            {
                m_program.Ui(() => simulator.Value = 32768);    // not transmitted: only GetPushSetVal knows it
                Edit();
                // F10 shows 50.0 % and F9 shows 95.0 %. After Escape the panel still shows 95.0 %,
                // with edit mode closed.
                Key(Keys.F10);
                WaitValue("50.0 %");
                Key(Keys.F9);
                WaitValue("95.0 %");
                Key(Keys.Escape);
                WaitValue("95.0 %", false);
            }
            finally
            {
                // The old simulator value is put back even when the test fails, because the
                // program is shared.
                m_program.Ui(() => simulator.Value = old);
            }
        }

        [Fact]
        public void UndoReturnsToTheStoredValue()
        {
            SetLevel(EnumModeLevel.Setup, "2222");
            Select(cnThicknessMin);
            WaitParameter("Thickness min");
            string stored = m_program.Ui(() => Parameter.M_strParameterCurrentValue);
            Edit();
            Press("btnUp");
            // The test waits only for any change from the stored text, so it does not depend on
            // the step size.
            Assert.True(m_program.WaitFor(() => Parameter.M_strParameterCurrentValue != stored));
            Key(Keys.Escape);
            WaitValue(stored, false);
            Assert.True(m_program.Ui(() => ((Control)m_program.Get("treeViewNew")).Enabled));
        }

        [Fact]
        public void ClosingInEditModeIsRefused()
        {
            Select("PC", "MPI PC node", "(#)", "Language");
            WaitParameter("Language");
            Edit();
            // Close is started with BeginInvoke because the refusal is a modal box. After OK, the
            // window must still be visible and still in edit mode.
            IAsyncResult close = m_program.Form.BeginInvoke((Action)(() => m_program.Form.Close()));
            Answer("Please close edit mode!", DialogResult.OK);
            Assert.True(close.AsyncWaitHandle.WaitOne(30000));
            Assert.True(m_program.Ui(() => m_program.Form.Visible && Parameter.IsEditMode));
        }

        [Fact]
        public void MasterResetSetsTheDefaultsOfTheChosenNodeAndLevel()
        {
            // ClassCmdLine is a private nested class built from an argument array. IsPWFactory
            // must be true for the first token and false for "/DEBUG".
            Type cmdLine = typeof(mdiMPI).GetNestedType("ClassCmdLine", BindingFlags.NonPublic);
            Func<string, bool> factory = token => (bool)cmdLine.GetProperty("IsPWFactory").GetValue(
                Activator.CreateInstance(cmdLine, new object[] { new[] { "MPI.exe", token } }));
            Assert.True(factory("FACTORY_PASSWORD_PLACEHOLDER"));
            Assert.False(factory("/DEBUG"));

            SetLevel(EnumModeLevel.Setup, "2222");
            string[] filter = { "Gauge", "Coating gauge", "Coating thickness", "Filter" };
            Select(filter);
            WaitParameter("Filter");
            Edit();
            // Filter is first saved as "Fast", so the reset has a visible effect.
            Press("btnUp");
            WaitValue("Fast");
            Key(Keys.F11);
            WaitValue("Fast", false);

            IAsyncResult done;
            Form dialog = OpenDialog("masterResetToolStripMenuItem", out done);
            m_program.Ui(() =>
            {
                var levels = (ComboBox)Control(dialog, "comboBoxAccessLevel");
                // The access level list must hold exactly Monitoring, Adjust and Setup, in that
                // order.
                Assert.Equal(new object[] { EnumModeLevel.Monitoring, EnumModeLevel.Adjust, EnumModeLevel.Setup }, levels.Items.Cast<object>());
                var nodes = (CheckedListBox)Control(dialog, "checkedListBoxNodes");
                // The Gauge\Coating gauge entry is found and checked by its text, and OK is then
                // clicked.
                nodes.SetItemChecked(nodes.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(@"Gauge\Coating gauge"), true);
                ((Button)Control(dialog, "buttonOk")).PerformClick();
            });
            Assert.True(done.AsyncWaitHandle.WaitOne(30000));
            Select(filter);
            WaitParameter("Filter");
            // After the reset, Filter reads "Medium" again instead of the saved "Fast".
            WaitValue("Medium", false);
        }

        [Fact]
        public void UserLevelWithPasswordShowsItsIconStatusAndParameters()
        {
            // SetLevel returns null when the dialog accepted the level.
            Assert.Null(SetLevel(EnumModeLevel.Setup, "2222"));
            m_program.Ui(() =>
            {
                Assert.Equal(EnumModeLevel.Setup, m_program.Get("m_enModusLevel"));
                Assert.Contains("Setup", ((ToolStripItem)m_program.Get("toolStripStatusLabelUserLevel")).Text);
                var image = (Bitmap)((ToolStripItem)m_program.Get("toolStripButtonUserLevel")).Image;
                var resources = typeof(mdiMPI).Assembly.GetType("MPI.Properties.Resources");
                var icon = (Bitmap)resources.GetProperty("UserLevel3", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                // The status button's centre pixel is compared with the centre pixel of the
                // UserLevel3 resource bitmap.
                Assert.Equal(icon.GetPixel(icon.Width / 2, icon.Height / 2), image.GetPixel(image.Width / 2, image.Height / 2));
            });
            Select("Gauge", "Coating gauge", "Coating thickness", "Filter");      // Setup
            // A Calibration parameter must not appear at Setup level.
            Assert.Null(m_program.Ui(() => Find(new[] { "Gauge", "Coating gauge", "Bath temperature", "Temp. alarm" })));   // Calibration
            // Going down to Monitoring is accepted with an empty password.
            Assert.Null(SetLevel(EnumModeLevel.Monitoring, ""));                    // down: no password
            Assert.Contains("Monitoring", m_program.Ui(() => ((ToolStripItem)m_program.Get("toolStripStatusLabelUserLevel")).Text));
        }

        [Fact]
        public void WrongPasswordKeepsTheLevel()
        {
            // The refusal message is returned and the level stays at Monitoring.
            Assert.Equal("Wrong password!", SetLevel(EnumModeLevel.Setup, "1111"));
            Assert.Equal(EnumModeLevel.Monitoring, m_program.Get("m_enModusLevel"));
            // without password parameter numbers every higher level stays locked, also for the lock value -2
            FieldInfo ids = typeof(mdiMPI).GetField("m_structUserLevelId", BindingFlags.Static | BindingFlags.NonPublic);
            // The static level ids are replaced with a default struct, and "-2" must still be
            // refused. The old ids are set back in finally, on the UI thread.
            object old = ids.GetValue(null);
            m_program.Ui(() => ids.SetValue(null, new mdiMPI.FormModusLevel.StructUserLevelId()));
            try { Assert.Equal("Wrong password!", SetLevel(EnumModeLevel.Setup, "-2")); }
            finally { m_program.Ui(() => ids.SetValue(null, old)); }
            Assert.Equal(EnumModeLevel.Monitoring, m_program.Get("m_enModusLevel"));
        }

        [Fact]
        public void ParametersAboveTheUserLevelAreNotInTheTree()
        {
            Select("Gauge", "Coating gauge", "(#)", "Operating time");              // Monitoring
            m_program.Ui(() =>
            {
                // At Monitoring, neither the Adjust parameter Thickness min nor the Layer profile
                // value may be in the tree.
                Assert.Null(Find(cnThicknessMin));                                          // Adjust
                Assert.Null(Find(new[] { "Gauge", "Coating gauge", "Layer profile" }));     // value at Adjust
            });
        }
        #endregion

        /// <summary>Leaves the program as found: edit mode closed, Monitoring level.</summary>
        public void Dispose()
        {
            // Escape closes any open edit mode first, because the level dialog must not meet an
            // open edit.
            if (m_program.Ui(() => Parameter.IsEditMode))
            {
                Key(Keys.Escape);
                m_program.WaitFor(() => !Parameter.IsEditMode);
            }
            if (!EnumModeLevel.Monitoring.Equals(m_program.Get("m_enModusLevel"))) SetLevel(EnumModeLevel.Monitoring, "");
        }

        #region Helpers
        /// <summary>
        /// The tree is looked up again on each access, as the first TreeView inside the treeViewNew
        /// container.
        /// </summary>
        private TreeView Tree { get { return ((Control)m_program.Get("treeViewNew")).Controls.OfType<TreeView>().First(); } }
        private UserControlParameter Parameter { get { return (UserControlParameter)m_program.Get("userControlParameter1"); } }
        private UserControlValueDef ValueDef(string name) { return (UserControlValueDef)m_program.Get(name); }
        /// <summary>
        /// Controls.Find searches every nested control, and Single requires exactly one control
        /// with that name.
        /// </summary>
        private static Control Control(Control parent, string name) { return parent.Controls.Find(name, true).Single(); }
        /// <summary>
        /// The invariant culture reads '.' as the decimal point, whatever the machine's culture is.
        /// </summary>
        private static double Number(string text) { return double.Parse(text.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>Selects the tree node of the path as a mouse click does; the module is scanned until the path is there.</summary>
        private void Select(params string[] path)
        {
            // Each prefix of the path is waited for, up to 60 s each. Only the module (depth 2)
            // and the last node are selected, so a four-part path selects the module and then the
            // parameter.
            for (int n = 1; n <= path.Length; n++)
            {
                string[] part = path.Take(n).ToArray();
                Assert.True(m_program.WaitFor(() => Find(part) != null, 60000), "no tree node " + string.Join("/", part));
                if (n != 2 && n != path.Length) continue;
                m_program.Ui(() =>
                {
                    TreeNode node = Find(part);
                    Tree.SelectedNode = node;
                    // The private select handler is called directly with a ByMouse action, as a
                    // click would raise it.
                    m_program.Call("treeViewNew_EventAfterSelect", Tree, new TreeViewEventArgs(node, TreeViewAction.ByMouse));
                });
            }
        }

        /// <summary>
        /// Find walks down one level per segment by exact node text, and returns null as soon as a
        /// segment is missing.
        /// </summary>
        private TreeNode Find(string[] path)
        {
            TreeNode node = null;
            TreeNodeCollection nodes = Tree.Nodes;
            foreach (string text in path)
            {
                node = nodes.Cast<TreeNode>().FirstOrDefault(t => t.Text == text);
                if (node == null) return null;
                nodes = node.Nodes;
            }
            return node;
        }

        private void WaitParameter(string name)
        {
            // The parameter name must match and its current value must be non-empty.
            Assert.True(m_program.WaitFor(() => Parameter.M_strParameterName == name && Parameter.M_strParameterCurrentValue != ""), "parameter " + name + " not shown");
        }

        private void WaitValue(string value, bool editMode = true)
        {
            // On a timeout, the message shows the expected value and edit state next to the
            // panel's ToString.
            Assert.True(m_program.WaitFor(() => Parameter.M_strParameterCurrentValue == value && Parameter.IsEditMode == editMode),
                string.Format("expected {0} (edit mode {1}): {2}", value, editMode, m_program.Ui(() => Parameter.ToString())));
        }

        private void Press(string button)
        {
            m_program.Ui(() => ((Button)Control(Parameter, button)).PerformClick());
        }

        private void Edit()
        {
            Press("btnEdit");
            Assert.True(m_program.WaitFor(() => Parameter.IsEditMode), "no edit mode");
        }

        /// <summary>A key of the parameter panel (F9, F10, F11, Esc), in the background: it may ask.</summary>
        private IAsyncResult Key(Keys key)
        {
            // ProcessCmdKey is called with an empty Message. Callers that need the result wait on
            // the returned handle.
            return m_program.Form.BeginInvoke((Action)(() => typeof(UserControlParameter).GetMethod("ProcessCmdKey", cnPrivate)
                .Invoke(Parameter, new object[] { new Message(), key })));
        }

        /// <summary>Enter in the input box of the parameter panel</summary>
        private void Input(string text)
        {
            m_program.Ui(() =>
            {
                Control input = Control(Parameter, "txtParameterUserInput");
                input.Text = text;
                typeof(UserControlParameter).GetMethod("txtParameterUserInput_KeyDown", cnPrivate).Invoke(Parameter, new object[] { input, new KeyEventArgs(Keys.Enter) });
            });
        }

        /// <summary>Answers the message box that shows the text.</summary>
        private void Answer(string text, DialogResult result)
        {
            Form box = null;
            // The box is the first modal form whose combined texts, including its children's
            // texts, contain the message.
            Assert.True(m_program.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && Texts(f).Contains(text))) != null), "no message " + text);
            bool fits = m_program.Ui(() =>
            {
                Label label = box.Controls.OfType<Label>().Single(l => l.Text == text);
                // The label must fit inside the box's client area on both axes.
                bool bFits = label.Right <= box.ClientSize.Width && label.Bottom <= box.ClientSize.Height;
                // The button is found among all nested buttons by its DialogResult.
                Buttons(box).First(b => b.DialogResult == result).PerformClick();
                return bFits;
            });
            Assert.True(fits, "the message does not fit into its box");
        }

        private static string Texts(Control control)
        {
            // Joins a control's text with its children's texts, recursively: a form "Save" holding
            // label "X" and button "Yes" gives "Save|X||Yes|".
            return control.Text + "|" + string.Join("|", control.Controls.Cast<Control>().Select(Texts));
        }

        private static Button[] Buttons(Control control)
        {
            return control.Controls.OfType<Button>().Concat(control.Controls.Cast<Control>().SelectMany(Buttons)).ToArray();
        }

        /// <summary>Answers the user level dialog of the menu; returns its message when it refuses (then cancelled).</summary>
        private string SetLevel(EnumModeLevel level, string password)
        {
            IAsyncResult done;
            Form dialog = OpenDialog("userLevelToolStripMenuItem", out done);
            string message = m_program.Ui(() =>
            {
                ((RadioButton)Control(dialog, "radioButton" + level)).Checked = true;
                Control(dialog, "textBoxPassword").Text = password;
                ((Button)Control(dialog, "buttonOk")).PerformClick();
                // A dialog that closed on OK has accepted the level. Otherwise the dialog is
                // cancelled and its info text is returned.
                if (!dialog.Visible) return null;
                ((Button)dialog.CancelButton).PerformClick();
                return Control(dialog, "labelInfo").Text;
            });
            Assert.True(done.AsyncWaitHandle.WaitOne(60000), "the level change did not end");
            return message;
        }

        /// <summary>Calls the menu item's handler in the background (it shows a modal dialog) and returns the dialog.</summary>
        private Form OpenDialog(string menuItem, out IAsyncResult done)
        {
            object item = m_program.Get(menuItem);
            // The click handler is started with BeginInvoke because it blocks in its modal dialog.
            // done completes once the dialog closes.
            done = m_program.Form.BeginInvoke((Action)(() => m_program.Call(menuItem + "_Click", item, EventArgs.Empty)));
            Form dialog = null;
            // The first modal form that is open is taken to be the dialog.
            Assert.True(m_program.WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal)) != null), "no dialog");
            return dialog;
        }
        #endregion
    }
}
