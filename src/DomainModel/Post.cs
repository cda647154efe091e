/*
 * Post entity with a heading, content, creation time and published flag, a back reference to its
 * Blog and an optional PostCategory marked Aggregation. Every setter raises PropertyChanged with
 * its property name. The Guid in _id is assigned at construction and serves as the identity.
 */
using System;
using System.ComponentModel;
using Technewlogic.ObjectLounge;

namespace GettingStartedDemo.DomainModel
{
    [Identity("_id")]
    public class Post : INotifyPropertyChanged
    {
        protected System.Guid _id = System.Guid.NewGuid();

        string _heading;
        string _content;
        DateTime _creationDate = new DateTime();
        bool _isPublished;

        public Post()
        {
            // Replaces the default DateTime with the local time at construction. It goes through
            // the protected setter, so PropertyChanged is raised too, and nothing else in the
            // document sets it.
            CreationDate = DateTime.Now;
        }

        public virtual string Heading
        {
            get { return _heading; }
            set { _heading = value; OnPropertyChanged("Heading"); }
        }

        public virtual string Content
        {
            get { return _content; }
            set { _content = value; OnPropertyChanged("Content"); }
        }

        public virtual DateTime CreationDate
        {
            get { return _creationDate; }
            protected set { _creationDate = value; OnPropertyChanged("CreationDate"); }
        }

        public virtual bool IsPublished
        {
            get { return _isPublished; }
            // MainWindow's publish button sets this to true, and nothing here sets it back to
            // false.
            set { _isPublished = value; OnPropertyChanged("IsPublished"); }
        }

        [MasterRef]
        public virtual Blog Blog { get; protected set; }
        [Aggregation]
        public virtual PostCategory PostCategory { get; set; }

        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
