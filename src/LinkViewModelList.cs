using Hydro.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hydro.MapView
{
    /// <summary>
    /// Keeps the ID index alongside the list. Only Add, AddRange, Remove, RemoveAt, RemoveAll and
    /// ChangeID keep the index current, so any other way of changing the list needs UpdateDict
    /// afterwards.
    /// </summary>
    [Serializable]
    public class LinkViewModelList : List<LinkCalcModel>
    {
        private Dictionary<string, LinkViewModel> dict;

        public LinkViewModelList()
        {
            dict = new Dictionary<string, LinkViewModel>();
        }

        /// <summary>
        /// Builds a new list on every read, so each Select, Find, FindAll and ForEach call copies
        /// the whole list. Every element must be a LinkViewModel or the cast throws.
        /// </summary>
        public List<LinkViewModel> ViewLinks
        {
            get
            {
                List<LinkViewModel> list = new List<LinkViewModel>();
                base.ForEach(l =>
                {
                    list.Add((LinkViewModel)l);
                });
                return list;
            }
        }

        /// <summary>
        /// Rebuilds the index from the list order. With duplicate IDs the first link keeps the key
        /// and later ones are reachable only through the linear search in the string indexer.
        /// </summary>
        public void UpdateDict()
        {
            dict = new Dictionary<string, LinkViewModel>();
            base.ForEach(link =>
            {
                if (!dict.ContainsKey(link.ID))
                {
                    dict.Add(link.ID, (LinkViewModel)link);
                }
            });
        }

        /// <summary>
        /// The order matters here: the entry is added under the new ID before it is removed under
        /// the old one. If newID is already a key, Add throws before the link's ID is changed. An
        /// oldID that is not in the index changes nothing.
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

        /// <summary>
        /// A duplicate ID is still added to the list, but the index keeps pointing at the first
        /// link with that ID.
        /// </summary>
        public new void Add(LinkViewModel linkCalcModel)
        {
            base.Add(linkCalcModel);
            if (!dict.ContainsKey(linkCalcModel.ID))
            {
                dict.Add(linkCalcModel.ID, linkCalcModel);
            }
        }

        public void AddRange(List<LinkViewModel> linkCalcModels)
        {
            base.AddRange(linkCalcModels);
            linkCalcModels.ForEach(link =>
            {
                if (!dict.ContainsKey(link.ID))
                {
                    dict.Add(link.ID, link);
                }
            });
        }

        /// <summary>
        /// Returns false for an out-of-range index instead of throwing. The ID key is removed even
        /// when another link with the same ID stays in the list.
        /// </summary>
        public new bool RemoveAt(int index)
        {
            if (index < 0 || index >= this.Count)
            {
                return false;
            }
            LinkCalcModel temp = base[index];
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

        /// <summary>
        /// Falls back to a linear search when the ID is missing from the index. Returns null when no
        /// link has that ID.
        /// </summary>
        public LinkViewModel this[string ID]
        {
            get
            {
                if (dict.ContainsKey(ID))
                {
                    return dict[ID];
                }
                else
                {
                    return (LinkViewModel)base.Find(l => l.ID == ID);
                }
            }
        }

        public new LinkViewModel this[int index]
        {
            get
            {
                return (LinkViewModel)base[index];
            }
        }

        public new void Sort()
        {
            base.Sort();
        }
        public new void Sort(Comparison<LinkCalcModel> comparison)
        {
            base.Sort(comparison);
        }

        public void Select(Action<LinkViewModel> action)
        {
            ViewLinks.ForEach(action);
        }

        public LinkViewModel Find(Predicate<LinkViewModel> match)
        {
            return ViewLinks.Find(match);
        }

        public List<LinkViewModel> FindAll(Predicate<LinkViewModel> match)
        {
            return ViewLinks.FindAll(match);
        }

        public void ForEach(Action<LinkViewModel> action)
        {
            ViewLinks.ForEach(action);
        }

        public new IEnumerator<LinkViewModel> GetEnumerator()
        {
            return ViewLinks.GetEnumerator();
        }

        /// <summary>
        /// Rebuilds the index afterwards, so the string indexer no longer returns the removed
        /// links.
        /// </summary>
        public new int RemoveAll(Predicate<LinkCalcModel> match)
        {
            int count = base.RemoveAll(match);
            UpdateDict();
            return count;
        }

        public new bool Remove(LinkViewModel linkCalcModel)
        {
            if (base.Remove(linkCalcModel))
            {
                if (dict.ContainsKey(linkCalcModel.ID))
                {
                    dict.Remove(linkCalcModel.ID);
                }
                return true;
            }
            return false;
        }
    }
}
