// Stand-in for Syncfusion's DataSource (not served): only the members the app's XAML and the
// SfListView stand-in use. It groups the items it is given by the property its first
// GroupDescriptor names, in the order the keys first appear.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Syncfusion.DataSource
{
    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
    }

    public class DataSource
    {
        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        public IEnumerable Source { get; set; }

        public IEnumerable<IGrouping<object, object>> Groups
        {
            get
            {
                var items = Source?.Cast<object>() ?? Enumerable.Empty<object>();
                var name = GroupDescriptors.FirstOrDefault()?.PropertyName;
                return items.GroupBy(i => name == null ? null : i.GetType().GetProperty(name)?.GetValue(i));
            }
        }
    }
}
