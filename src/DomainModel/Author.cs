/*
 * Author entity with a name, a password value and at most one owned Blog. Each setter raises
 * PropertyChanged under the property's name. Its identity is the _id Guid, which gets a new value
 * when the object is constructed and is named by the Identity attribute.
 */
using System;
using System.ComponentModel;
using Technewlogic.ObjectLounge;

namespace GettingStartedDemo.DomainModel
{
    [Identity("_id")]
    public class Author : INotifyPropertyChanged
    {
        protected System.Guid _id = System.Guid.NewGuid();
        string _name;
        string _password;
        Blog _blog;

        public virtual string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public virtual string Password
        {
            get { return _password; }
            set { _password = value; OnPropertyChanged("Password"); }
        }

        /// <summary>
        /// Blog is marked Composition, and MainWindow detaches a blog by setting this property to
        /// null.
        /// </summary>
        [Composition]
        public virtual Blog Blog
        {
            get { return _blog; }
            set { _blog = value; OnPropertyChanged("Blog"); }
        }

        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
