/*
 * Stores nodes in list order and keeps a dictionary from node ID to node beside the list, so the
 * string indexer can usually skip a linear scan. The dictionary holds the same object references
 * as the list, so a change made through one is seen through the other. ViewNodes builds a fresh
 * copy on every call, and Select, Find, FindAll and ForEach all run over that copy rather than
 * over the list itself.
 */
using Hydro.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hydro.MapView
{
    /// <summary>
    /// Same ID index as LinkViewModelList, but values are stored as NodeCalcModel and cast to
    /// NodeViewModel on read. Only Add, AddRange, Remove, RemoveAt, RemoveAll and ChangeID keep the
    /// index in step with the list.
    /// </summary>
    [Serializable]
    public class NodeViewModelList : List<NodeCalcModel>
    {
        /// <summary>
        /// Holds the first node added for each ID; a later node with an ID that is already a key is
        /// kept in the list but never enters the index.
        /// </summary>
        private Dictionary<string, NodeCalcModel> dict;

        public NodeViewModelList()
        {
            dict = new Dictionary<string, NodeCalcModel>();
        }

        public void UpdateDict()
        {
            // A new dictionary is built rather than the old one cleared, and list order decides
            // which of two nodes with the same ID is indexed, since the first one met wins.
            dict = new Dictionary<string, NodeCalcModel>();
            base.ForEach(node =>
            {
                if (!dict.ContainsKey(node.ID))
                {
                    dict.Add(node.ID, node);
                }
            });
        }

        /// <summary>
        /// Adds the new key before removing the old one. If newID already exists, Add throws before
        /// the node's ID is changed.
        /// </summary>
        public void ChangeID(string oldID, string newID)
        {
            if (dict.ContainsKey(oldID))
            {
                dict.Add(newID, dict[oldID]);
                dict[oldID].ID = newID;
                dict.Remove(oldID);
            }
        }

        public new void Add(NodeViewModel nodeCalcModel)
        {
            base.Add(nodeCalcModel);
            // The node is appended even when its ID is already a key; the index then keeps
            // pointing at the earlier node with that ID.
            if (!dict.ContainsKey(nodeCalcModel.ID))
            {
                dict.Add(nodeCalcModel.ID, nodeCalcModel);
            }
        }

        public void AddRange(List<NodeViewModel> nodeCalcModels)
        {
            base.AddRange(nodeCalcModels);
            // Duplicates inside the range are handled the same way: if two nodes in the range
            // share an ID, only the first is indexed.
            nodeCalcModels.ForEach(node =>
            {
                if (!dict.ContainsKey(node.ID))
                {
                    dict.Add(node.ID, node);
                }
            });
        }

        public new bool Remove(NodeViewModel nodeCalcModel)
        {
            // The list match goes by object equality, but the key is removed by ID, so removing a
            // duplicate also drops the key of the other node with that ID; the string indexer then
            // still finds that node by scanning.
            if (base.Remove(nodeCalcModel))
            {
                if (dict.ContainsKey(nodeCalcModel.ID))
                {
                    dict.Remove(nodeCalcModel.ID);
                }
                return true;
            }
            return false;
        }

        public new bool RemoveAt(int index)
        {
            // An out-of-range index returns false rather than throwing, e.g. with Count 3 both -1
            // and 3 give false.
            if (index < 0 || index >= this.Count)
            {
                return false;
            }
            // The node is read before it is removed so that its ID is still known for the
            // dictionary step.
            NodeCalcModel temp = base[index];
            base.RemoveAt(index);
            if (dict.ContainsKey(temp.ID))
            {
                dict.Remove(temp.ID);
            }
            return true;
        }

        public new int Count
        {
            get
            {
                return base.Count;
            }
        }

        public NodeViewModel this[string ID]
        {
            get
            {
                // A missed key still falls through to a scan, which covers nodes added by
                // unindexed routes; a stored item that is not a NodeViewModel makes the cast throw
                // InvalidCastException.
                if (dict.ContainsKey(ID))
                {
                    return (NodeViewModel)dict[ID];
                }
                else
                {
                    return (NodeViewModel)base.Find(l => l.ID == ID);
                }
            }
        }

        public NodeViewModel this[int index]
        {
            get
            {
                // Unlike RemoveAt, an out-of-range index is not checked here, so the base list
                // throws ArgumentOutOfRangeException.
                return (NodeViewModel)base[index];
            }
        }

        public List<NodeViewModel> ViewNodes
        {
            get
            {
                // Each call costs a full pass; changes to the returned list do not reach this
                // list, but the node objects are shared.
                List<NodeViewModel> list = new List<NodeViewModel>();
                foreach (var item in this)
                {
                    list.Add((NodeViewModel)item);
                }
                return list;
            }
        }

        public new void Sort()
        {
            base.Sort();
        }
        public new void Sort(Comparison<NodeCalcModel> comparison)
        {
            base.Sort(comparison);
        }

        public void Select(Action<NodeViewModel> action)
        {
            // Because the action runs over a copy, it may add to or remove from this list without
            // breaking the loop.
            ViewNodes.ForEach(action);
        }

        public NodeViewModel Find(Predicate<NodeViewModel> match)
        {
            return ViewNodes.Find(match);
        }

        public List<NodeViewModel> FindAll(Predicate<NodeViewModel> match)
        {
            return ViewNodes.FindAll(match);
        }

        public void ForEach(Action<NodeViewModel> action)
        {
            ViewNodes.ForEach(action);
        }

        /// <summary>
        /// Rebuilds the index afterwards, so the string indexer no longer returns the removed
        /// nodes.
        /// </summary>
        public new int RemoveAll(Predicate<NodeCalcModel> match)
        {
            int count = base.RemoveAll(match);
            UpdateDict();
            return count;
        }
    }
}
