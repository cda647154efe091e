/*
 * Blog entity with a Guid identity, an observable Name, a back reference to its Author and the
 * list of Posts it is composed of.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Technewlogic.ObjectLounge;

namespace GettingStartedDemo.DomainModel
{
    [Identity("_id")]
    public class Blog : INotifyPropertyChanged
    {
        protected System.Guid _id = System.Guid.NewGuid();
        string _name;

        public virtual string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// Author and Posts have protected setters, so code here only reads them. Posts are
        /// attached through Posts.Add and removed through Posts.Remove.
        /// </summary>
        [MasterRef]
        public virtual Author Author { get; protected set; }
        [Composition]
        public virtual IList<Post> Posts { get; protected set; }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
