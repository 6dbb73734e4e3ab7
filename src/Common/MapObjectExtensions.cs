/*
 * Keeps one process-wide undo and redo history for map edits. Property-grid edits and calls to
 * AddCommand each push an UndoRedoCommand onto the undo stack and empty the redo stack. Undo pops
 * a command, runs its Undo and moves it to the redo stack, and Redo does the reverse. AddCommand
 * picks how to rebuild a change from a name: Add and Remove toggle an item in a MapViewNetWork,
 * Map restores the view settings of a MapDimensions, and any other name is treated as a property
 * set through TypeDescriptor on one view model or on each item of a list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Hydro.MapView.Common
{
    public static class MapObjectExtensions
    {
        /// <summary>
        /// Static, so every grid and every caller in the process shares the same history; the top
        /// of the stack is the most recent change.
        /// </summary>
        static readonly Stack<UndoRedoCommand<object>> _undoStack = new Stack<UndoRedoCommand<object>>();
        /// <summary>
        /// Holds undone commands until a new command is recorded, which empties it.
        /// </summary>
        static readonly Stack<UndoRedoCommand<object>> _redoStack = new Stack<UndoRedoCommand<object>>();


        /// <summary>
        /// Hooks the grid's PropertyValueChanged so each completed edit of a selected
        /// IBaseViewModel is recorded; selections of other types are not recorded. Hooking the same
        /// grid twice records each edit twice.
        /// </summary>
        public static void AddUndoRedoSupport(this List<IBaseViewModel> list, PropertyGrid propertyGrid)
        {
            propertyGrid.PropertyValueChanged += (sender, e) =>
            {
                var viewModel = propertyGrid.SelectedObject;
                if (viewModel is IBaseViewModel editedNode)
                {
                    if (editedNode != null)
                    {
                        var oldValue = e.OldValue;
                        var newValue = e.ChangedItem.Value;
                        // The descriptor is looked up by name on the edited object, and both
                        // actions use it as the same setter, so which direction runs depends only
                        // on which stored value the command hands to the action.
                        var propertyDescriptor = TypeDescriptor.GetProperties(editedNode)[e.ChangedItem.PropertyDescriptor.Name];
                        var changeCommand = new UndoRedoCommand<object>(
                            oldValue, 
                            newValue, 
                            v => propertyDescriptor.SetValue(editedNode, v), 
                            v => propertyDescriptor.SetValue(editedNode, v)
                        );

                        _undoStack.Push(changeCommand);
                        // A fresh edit starts a new branch of history, so commands undone earlier
                        // can no longer be redone.
                        _redoStack.Clear();
                    }
                }
                
            };
        }
        public static void AddCommand(UndoRedoCommand<object> command)
        {
            _undoStack.Push(command);
            _redoStack.Clear();
        }

        /// <summary>
        /// Returns the input as List&lt;IBaseViewModel&gt;, copying a node or link list into a new
        /// list of the same references, or null for any other input.
        /// </summary>
        private static List<IBaseViewModel> getObj(object o)
        {
            var obj = o as List<IBaseViewModel>;
            if (obj == null)
            {
                var list_node = o as List<NodeViewModel>;
                if (list_node != null)
                    obj = new List<IBaseViewModel>(list_node);
                var list_link = o as List<LinkViewModel>;
                if (list_link != null)
                    obj = new List<IBaseViewModel>(list_link);
            }
            return obj;
        }
        public static void AddCommand(object o, string PropertyDescriptorName, dynamic oldValue, dynamic newValue)
        {
            switch (PropertyDescriptorName)
            {
                case "Add":
                    {
                        var net = o as MapViewNetWork;
                        // Both actions ignore their argument and act on the captured newValue, the
                        // item that was added; undo removes it and redo adds it back.
                        Action<object> oldA = (v) => net.Remove(newValue);
                        Action<object> newA = (v) => net.Add(newValue);
                        AddCommand(new UndoRedoCommand<object>(oldValue, newValue, oldA, newA));
                        break;
                    }
                case "Remove":
                    {
                        var net = o as MapViewNetWork;
                        // The mirror of Add: undo puts the removed item back and redo removes it
                        // again.
                        Action<object> oldA = (v) => net.Add(newValue);
                        Action<object> newA = (v) => net.Remove(newValue);
                        AddCommand(new UndoRedoCommand<object>(oldValue, newValue, oldA, newA));
                        break;
                    }
                
                case "Map":
                    {
                        // oldValue and newValue are dynamic snapshots that must expose Center,
                        // zoom, rotation and rotationF; the four values are copied back in the
                        // same order in each direction.
                        var mv = o as MapDimensions;
                        Action<object> oldA = (v) =>
                        {
                            mv.Center = oldValue.Center;
                            mv.zoom = oldValue.zoom;
                            mv.rotation = oldValue.rotation;
                            mv.rotationF = oldValue.rotationF;
                        };
                        Action<object> newA = (v) =>
                        {
                            mv.Center = newValue.Center;
                            mv.zoom = newValue.zoom;
                            mv.rotation = newValue.rotation;
                            mv.rotationF = newValue.rotationF;
                        };
                        AddCommand(new UndoRedoCommand<object>(oldValue, newValue, oldA, newA));
                        break;
                    }
                default:
                    {
                        var obj = o as IBaseViewModel;
                        if (obj != null)
                        {
                            var propertyDescriptor = TypeDescriptor.GetProperties(obj)[PropertyDescriptorName];
                            // An unknown property name records nothing.
                            if (propertyDescriptor == null)
                                return;
                            Action<object> oldA = (v) => propertyDescriptor.SetValue(obj, v);
                            Action<object> newA = (v) => propertyDescriptor.SetValue(obj, v);
                            AddCommand(new UndoRedoCommand<object>(oldValue, newValue, oldA, newA));
                        }
                        else if (o is List<IBaseViewModel> || o is List<NodeViewModel> || o is List<LinkViewModel>)
                        {
                            var objects = getObj(o);
                            var list_command = new List<UndoRedoCommand<object>>();
                            // Resolved from the first item that has the property and then reused
                            // for the rest, so later items are assumed to share it; items before
                            // that one are skipped.
                            PropertyDescriptor propertyDescriptor = null;
                            for (int i = 0; i < objects.Count; i++)
                            {
                                var node = objects[i];
                                if (propertyDescriptor == null)
                                    propertyDescriptor = TypeDescriptor.GetProperties(node)[PropertyDescriptorName];
                                if (propertyDescriptor != null)
                                {
                                    var _node = node;
                                    Action<object> oldA = (v) => propertyDescriptor.SetValue(_node, v);
                                    Action<object> newA = (v) => propertyDescriptor.SetValue(_node, v);
                                    // oldValue and newValue must be indexable by position with an
                                    // entry for each item. For three nodes changed from 10, 20 and
                                    // 30 to 5, oldValue[i] is 10, 20, 30 and newValue[i] is 5
                                    // each, giving three child commands.
                                    UndoRedoCommand<object> a = new UndoRedoCommand<object>(oldValue[i], newValue[i], oldA, newA);
                                    list_command.Add(a);
                                }
                            }
                            // Children are undone and redone in list order.
                            Action<object> oldAs = (v) =>
                            {
                                for (int i = 0; i < list_command.Count; i++)
                                    list_command[i].Undo();
                            };

                            Action<object> newAs = (v) =>
                            {
                                for (int i = 0; i < list_command.Count; i++)
                                    list_command[i].Redo();
                            };

                            // The compound is pushed as a single entry, so one Undo reverts every
                            // item in the batch; its own values are null because the children hold
                            // them.
                            AddCommand(new UndoRedoCommand<object>(null, null, oldAs, newAs));
                        }
                        break;
                    }
            }
        }

        public static void Undo()
        {
            // An empty stack makes Undo a no-op.
            if (_undoStack.Count > 0)
            {
                var command = _undoStack.Pop();
                command.Undo();
                // Moving the command keeps it available for Redo, which moves it back.
                _redoStack.Push(command);
            }
        }

        public static void Redo()
        {
            // Does nothing when nothing has been undone since the last recorded command.
            if (_redoStack.Count > 0)
            {
                var command = _redoStack.Pop();
                command.Redo();
                _undoStack.Push(command);
            }
        }
    }
}
