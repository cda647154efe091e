/*
 * Category entity with a Guid identity set at construction and a Name whose setter raises
 * PropertyChanged. Posts point to it through Post.PostCategory.
 */
using System.ComponentModel;
using Technewlogic.ObjectLounge;

namespace GettingStartedDemo.DomainModel
{
    [Identity("_id")]
    public class PostCategory : INotifyPropertyChanged
    {
        protected System.Guid _id = System.Guid.NewGuid();
        string _name;

        public virtual string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            // The null check keeps the setter from failing when no handler is attached.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));                
        }
    }
}
