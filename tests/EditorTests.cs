/*
 * Covers the undo/redo history kept by MapObjectExtensions and the WinForms editors used in
 * property grids. Each command is recorded after its change has already been made, holding the old
 * and new values, so Undo puts back the old state and Redo reapplies the new one. The tag editor
 * opens a modal form, so a timer drives that form from inside its message loop. The template
 * editor and the property grid are given small fakes for the services and grid items they expect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Hydro.MapView;
using Hydro.MapView.Common;
using Xunit;

public class EditorTests
{
    [Fact]
    public void UndoRedo_PropertyEditsListsViewsAndBulkEdits()
    {
        var net = new MapViewNetWork();
        var j = net.AddJunction(new PointF(0, 0));
        j.Demand = 2;
        // The command is recorded after the change, with old value 1 and new value 2 for the
        // Demand property.
        MapObjectExtensions.AddCommand(j, "Demand", 1f, 2f);
        MapObjectExtensions.Undo();
        Assert.Equal(1, j.Demand);
        MapObjectExtensions.Redo();
        Assert.Equal(2, j.Demand);

        var added = new List<IBaseViewModel> { net.AddJunction(new PointF(1, 0)) };
        // An "Add" command holds the added objects: Undo takes them out of the network, and Redo
        // puts them back.
        MapObjectExtensions.AddCommand(net, "Add", null, added);
        MapObjectExtensions.Undo();
        Assert.Equal(1, net.Nodes.Count);
        MapObjectExtensions.Redo();
        Assert.Equal(2, net.Nodes.Count);
        // The "Remove" command stores the list that Remove returns, so Redo can remove the same
        // objects again.
        MapObjectExtensions.AddCommand(net, "Remove", null, net.Remove(added));
        MapObjectExtensions.Undo();
        Assert.Equal(2, net.Nodes.Count);
        MapObjectExtensions.Redo();
        Assert.Equal(1, net.Nodes.Count);

        var view = new MapDimensions { zoom = 1 };
        var old = view.Copy();
        view.zoom = 2;
        view.Center = new PointF(5, 5);
        // A "Map" command stores two copies of the view. Undo restores zoom 1 and an empty centre,
        // and Redo restores zoom 2 and centre (5, 5).
        MapObjectExtensions.AddCommand(view, "Map", old, view.Copy());
        MapObjectExtensions.Undo();
        Assert.Equal((1f, PointF.Empty), (view.zoom, view.Center));
        MapObjectExtensions.Redo();
        Assert.Equal((2f, new PointF(5, 5)), (view.zoom, view.Center));

        var nodes = new List<IBaseViewModel> { j, added[0] };
        j.Demand = 5;
        ((NodeViewModel)added[0]).Demand = 6;
        // A bulk command gives one old and one new value per object, matched by position: j gets 2
        // and 5, and the added node gets 0 and 6.
        MapObjectExtensions.AddCommand(nodes, "Demand", new object[] { 2f, 0f }, new object[] { 5f, 6f });
        MapObjectExtensions.Undo();
        Assert.Equal(new[] { 2f, 0f }, nodes.Cast<NodeViewModel>().Select(n => n.Demand));
        MapObjectExtensions.Redo();
        Assert.Equal(new[] { 5f, 6f }, nodes.Cast<NodeViewModel>().Select(n => n.Demand));

        var links = new List<LinkViewModel> { new PipeViewModel { Diameter = 150 }, new ValveViewModel { Diameter = 150 } };
        MapObjectExtensions.AddCommand(links, "Diameter", new object[] { 100f, 100f }, new object[] { 150f, 150f });
        MapObjectExtensions.Undo();
        Assert.Equal(new[] { 100f, 100f }, links.Select(l => l.Diameter));
        // Undo reverts only the last command, the diameters, so the node demands keep their redone
        // values of 5 and 6.
        Assert.Equal(new[] { 5f, 6f }, nodes.Cast<NodeViewModel>().Select(n => n.Demand));
    }

    [Fact]
    public void AddUndoRedoSupport_RecordsPropertyGridEdits()
    {
        var junction = new JunctionViewModel { Demand = 2 };
        var grid = new TestGrid { SelectedObject = junction };
        // Hooks the grid's property-change event so that each edit made in the grid is recorded as
        // a command.
        new List<IBaseViewModel> { junction }.AddUndoRedoSupport(grid);

        // Sets Demand to 7 and raises the change event with the old value 2, as a user edit in the
        // grid would.
        grid.Edit(junction, "Demand", 7f);
        MapObjectExtensions.Undo();
        Assert.Equal(2, junction.Demand);
        MapObjectExtensions.Redo();
        Assert.Equal(7, junction.Demand);
    }

    [Fact]
    public void TagEditor_AddsUpdatesAndRemovesTags()
    {
        // Adds a and b, overwrites the selected b with c, deletes the selected a, then confirms,
        // which leaves only c.
        var result = RunTagEditor(null, form =>
        {
            var text = Find<TextBox>(form).Single();
            var list = Find<ListBox>(form).Single();
            text.Text = "a";
            Button(form, "添加").PerformClick();
            text.Text = "b";
            Button(form, "添加").PerformClick();
            list.SelectedIndex = 1;
            text.Text = "c";
            Button(form, "更新").PerformClick();
            list.SelectedIndex = 0;
            Button(form, "删除").PerformClick();
            Button(form, "确定").PerformClick();
        });

        var tags = Assert.IsType<TagList>(result);
        Assert.Equal(new[] { "c" }, tags);
        var kept = new TagList("x");
        // Cancel returns the same instance it was given, and the y added before cancelling never
        // reaches the list.
        Assert.Same(kept, RunTagEditor(kept, form =>
        {
            Find<TextBox>(form).Single().Text = "y";
            Button(form, "添加").PerformClick();
            Button(form, "取消").PerformClick();
        }));
        Assert.Equal(new[] { "x" }, kept);
        // The text form splits on commas and keeps empty entries. An empty list prints as "null",
        // and "null" reads back as an empty list.
        Assert.Equal(new[] { "a", "", "b" }, new TagList("a,,b"));
        Assert.Equal("null", new TagList().ToString());
        Assert.Empty(new TagList("null"));
    }

    [Fact]
    public void DlTemplateEditor_OffersTheShippedTemplates()
    {
        var editor = new DlTemplateEditor();
        var service = new DropDownService();

        // The service picks entry 1 of the two offered names. The editor returns "2", which
        // ToDisplyName maps to that second name.
        var chosen = editor.EditValue(new Context(), service, "old");

        Assert.Equal(UITypeEditorEditStyle.DropDown, editor.GetEditStyle(null));
        Assert.Equal(new[] { "普通住宅", "公共卫生间" }, service.Offered);
        Assert.Equal("2", chosen);
        Assert.Equal("公共卫生间", new MapViewNetWork().ToDisplyName((string)chosen));
        Assert.Null(new MapViewNetWork().ToDisplyName(""));
        // Without a pick, the editor returns the value it was given.
        service.Pick = -1;
        Assert.Equal("old", editor.EditValue(new Context(), service, "old"));
    }

    static object RunTagEditor(object value, Action<Form> act)
    {
        // EditValue shows the form modally and blocks this thread. The timer ticks inside the
        // modal loop every 50 ms, waits until the form is visible, stops itself, and then runs act
        // on the form.
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            var form = Application.OpenForms.OfType<TagEditorForm>().FirstOrDefault();
            if (form == null || !form.Visible)
                return;
            timer.Stop();
            act(form);
        };
        timer.Start();
        return new MyEditor().EditValue(null, null, value);
    }

    static IEnumerable<T> Find<T>(Control control) where T : Control
    {
        // Walks the control tree depth first, yielding each control of type T before searching its
        // children, so nested controls are found too.
        return control.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(Find<T>(c)));
    }

    static Button Button(Form form, string text)
    {
        // Uses Single, so each caption must match exactly one button on the form.
        return Find<Button>(form).Single(b => b.Text == text);
    }

    class TestGrid : PropertyGrid
    {
        public void Edit(object component, string property, object value)
        {
            // Goes through the type descriptor as the grid does, reading the old value before
            // setting the new one so that the event carries both.
            var descriptor = TypeDescriptor.GetProperties(component)[property];
            var old = descriptor.GetValue(component);
            descriptor.SetValue(component, value);
            OnPropertyValueChanged(new PropertyValueChangedEventArgs(new Item(component, descriptor), old));
        }
    }

    /// <summary>
    /// The smallest GridItem that can carry the component and its descriptor into the change event.
    /// Value reads the live property.
    /// </summary>
    class Item : GridItem
    {
        readonly object _component;

        public Item(object component, PropertyDescriptor descriptor)
        {
            _component = component;
            PropertyDescriptor = descriptor;
        }

        public override GridItemCollection GridItems => null;
        public override GridItemType GridItemType => GridItemType.Property;
        public override string Label => PropertyDescriptor.DisplayName;
        public override GridItem Parent => null;
        public override PropertyDescriptor PropertyDescriptor { get; }
        public override object Value => PropertyDescriptor.GetValue(_component);
        public override bool Select() => true;
    }

    /// <summary>
    /// An empty context: its instance, descriptor, container and every service are null.
    /// </summary>
    class Context : ITypeDescriptorContext
    {
        public IContainer Container => null;
        public object Instance => null;
        public PropertyDescriptor PropertyDescriptor => null;
        public object GetService(Type serviceType) => null;
        public bool OnComponentChanging() => true;
        public void OnComponentChanged() { }
    }

    /// <summary>
    /// Acts as both the provider and the editor service. GetService returns this object for
    /// IWindowsFormsEditorService, and DropDownControl records the combo's items and selects Pick
    /// instead of showing a drop-down.
    /// </summary>
    class DropDownService : IServiceProvider, IWindowsFormsEditorService
    {
        public List<string> Offered;
        /// <summary>
        /// The index to select in the offered list. A negative value leaves the selection
        /// untouched.
        /// </summary>
        public int Pick = 1;

        public object GetService(Type serviceType) => serviceType == typeof(IWindowsFormsEditorService) ? this : null;

        public void DropDownControl(Control control)
        {
            var combo = (ComboBox)control;
            Offered = combo.Items.Cast<object>().Select(i => i.ToString()).ToList();
            if (Pick >= 0)
                combo.SelectedIndex = Pick;
        }

        public void CloseDropDown() { }
        public DialogResult ShowDialog(Form dialog) => DialogResult.None;
    }
}
