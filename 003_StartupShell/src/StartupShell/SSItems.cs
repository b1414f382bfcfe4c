/*
 * Item list behind the status rows on the startup form. Each SSItem carries a string id, a status
 * and a description, and SSItemCollection keeps items in insertion order with at most one item per
 * id when they are added through Add.
 */
using System.Collections;
using System.Windows.Forms;

namespace StartupShell
{
    public class SSItem
    {
        public string id { get; set; }
        public string description { get; set; }
        public string status { get; set; }

        enum SSI_State{
            DISABLED,
            OK,
            INPROGRESS,
            FAIL,
            NOTFOUND};

        /// <summary>
        /// Only the id is set; status and description stay null until assigned.
        /// </summary>
        public SSItem(string name)
        {
            id = name;
        }
    }

    public class SSItemCollection : CollectionBase
    {
        public SSItem this[int nIndex]
        {
            get
            {
                return (SSItem)this.List[nIndex];
            }
        }

        /// <summary>
        /// Returns the existing item when the id is already present, so repeated ADDs update one
        /// row instead of duplicating it.
        /// </summary>
        public SSItem Add(string name)
        {
            SSItem item = Find(name);
            if (item == null)
            {
                item = new SSItem(name);
                this.List.Add(item);
            }
            return item;
        }

        /// <summary>
        /// Does nothing when no item has that id.
        /// </summary>
        public void Remove(string name)
        {
            SSItem item = Find(name);
            if (item != null)
            {
                this.List.Remove(item);
            }
        }

        public void Clear()
        {
            this.List.Clear();
        }

        /// <summary>
        /// Linear search by exact, case-sensitive id; returns the first match, or null when none is
        /// found.
        /// </summary>
        public SSItem Find(string name)
        {
            foreach (SSItem item in this)
            {
                if (item.id == name)
                {
                    return item;
                }
            }
            return null;
        }

    }


}
