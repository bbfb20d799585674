using Autodesk.Revit.DB;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace elletor.core
{
    public class SystemTreeViewModel : INotifyPropertyChanged
    {
        private SystemTreeViewModel _parent;
        private bool? _isChecked = true;
        /// <summary>
        /// SystemType is stored only when an id is given; without one, ID stays 0 and SystemType
        /// stays null.
        /// </summary>
        public SystemTreeViewModel(string name, int? id=null, string systemType = null)
        {
            Name = name;
            if(id.HasValue)
            {
                ID = id.Value;
                SystemType = systemType;
            }
            Children = new List<SystemTreeViewModel>();
        }

        public string Name { get; set; }
        public int ID { get; set; }

        public bool ShouldAddIcon
        {
            get
            {
                return ID > 0;
            }
        }
        public string SystemType { get; set; }
        

        public List<SystemTreeViewModel> Children { get; set; }



        public bool? IsChecked
        {
            get { return _isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        /// <summary>
        /// The early return on an unchanged value ends the recursion. Children are set with
        /// updateParent false, so they don't call back upward, and a parent reached through
        /// VerifyCheckedState is set with updateChildren false, so it doesn't push down again. A
        /// null value is never pushed to children.
        /// </summary>
        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == _isChecked)
                return;

            _isChecked = value;

            if (updateChildren && _isChecked.HasValue)
                Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));

            if (updateParent && _parent != null)
                _parent.VerifyCheckedState();

            NotifyPropertyChanged("IsChecked");
        }

        /// <summary>
        /// Takes the first child's state and switches to null as soon as a later child differs:
        /// children true, true, false give null, while all true gives true. With no children the
        /// state stays null.
        /// </summary>
        private void VerifyCheckedState()
        {

            bool? state = default;
            for (int i = 0; i < Children.Count; i++)
            {
                var current = Children[i].IsChecked;
                if (i == 0)
                    state = current;
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            SetIsChecked(state, false, true);
        }

        /// <summary>
        /// Must run after all children are added, because a child added later has no parent link
        /// and won't update its parent when checked.
        /// </summary>
        private void Initialize()
        {
            foreach (var child in Children)
            {
                child._parent = this;
                child.Initialize();

            }
        }
        

        public static List<SystemTreeViewModel> SetTree(IEnumerable<IGrouping<string, Element>> systemsGroups)
        {
            List<SystemTreeViewModel> model = new List<SystemTreeViewModel>();

            SystemTreeViewModel firstTree = new SystemTreeViewModel(name: "Todos");
            

            model.Add(firstTree);

            foreach (var system in systemsGroups)
            {
                SystemTreeViewModel heading = new SystemTreeViewModel(name: system.Key);
                
                foreach (var pipingSystem in system)
                {
                    // Only leaves get an ID; the root and headings keep 0, so ShouldAddIcon is true
                    // only for leaves.
                    heading.Children.Add(new SystemTreeViewModel(name: pipingSystem.Name, id: pipingSystem.Id.IntegerValue));
                }
                firstTree.Children.Add(heading);
            }
            firstTree.Initialize();

            return model;
        }


        /// <summary>
        /// Returns a new, empty list on every call.
        /// </summary>
        public static List<string> GetTree()
        {

            List<string> treeViewItems = new List<string>();

            return treeViewItems;
        }





        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }



    }
}
