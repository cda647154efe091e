/*
 * Main window that opens the object store, seeds a demo author when none exists, asks for a login,
 * and then edits authors, blogs, categories and posts. Every change runs inside
 * _engine.ExecuteTransaction, and the Create dialogs are shown inside one so that their
 * CreateInstance calls and collection changes happen in it. Selection is chained: setting
 * SelectedAuthor sets SelectedBlog, which clears SelectedPost, and each step raises
 * PropertyChanged. The engine is closed when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using GettingStartedDemo.DomainModel;
using Technewlogic.ObjectLounge;

namespace GettingStartedDemo
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set once by InitializeObjectLounge and shared with every dialog this window opens.
        /// </summary>
        Engine<DomainModelContext> _engine;
        Author _selectedAuthor;
        Blog _selectedBlog;
        PostCategory _selectedPostCategory;
        Post _selectedPost;

        public MainWindow()
        {
            // The engine and Context are created first, so both exist before the components load
            // and before login runs.
            InitializeObjectLounge();
            InitializeComponent();
            Authenticate();
        }

        public DomainModelContext Context { get; private set; }

        private void InitializeObjectLounge()
        {
            Context = new DomainModelContext();
            // The engine is created for this Context instance and the store.sdf file, and the Any
            // check below reads Context.Authors right after.
            _engine = EngineFactory.CreateEngine("store.sdf", Context);      

            // Seeding happens only when no author is named exactly Demo, so restarting does not
            // add duplicates. The seeded author goes through the same PasswordHash.Create path as
            // CreateAuthorWindow.
            if (!Context.Authors.Any(it => it.Name == "Demo"))
            {
                _engine.ExecuteTransaction(()=> 
                    {
                        // This is just demo code.
                        var author = _engine.CreateInstance<Author>();
                        author.Name="Demo";
                        author.Password=PasswordHash.Create("Demo123");
                        Context.Authors.Add(author);
                    });                
            }
        }

        private void Authenticate()
        {
            var loginWindow = new LoginWindow(Context);
            loginWindow.ShowDialog();

            // If the login dialog closes without Success, the whole application is shut down.
            if (!loginWindow.Success)
            {
                Application.Current.Shutdown();
            }
        }        

        public Author SelectedAuthor
        {
            get { return _selectedAuthor; }
            set
            {
                _selectedAuthor = value;
                OnPropertyChanged("SelectedAuthor");
                
                // Example: choosing an author with no blog sets SelectedBlog to null, and that
                // setter clears SelectedPost, so no post from the previous author stays selected.
                if (value != null)
                {
                    SelectedBlog = SelectedAuthor.Blog;             
                }
                else
                {
                    SelectedBlog = null;
                }
            }
        }

        public Blog SelectedBlog
        {
            get { return _selectedBlog; }
            // The setter is private, so blogs are selected only through SelectedAuthor or the blog
            // buttons, and every change clears SelectedPost.
            private set 
            { 
                _selectedBlog = value;
                OnPropertyChanged("SelectedBlog");
                SelectedPost = null;
            }
        }

        public PostCategory SelectedPostCategory
        {
            get
            {
                return _selectedPostCategory;
            }
            set
            {
                _selectedPostCategory = value;
                OnPropertyChanged("SelectedPostCategory");
            }
        }

        public Post SelectedPost
        {
            get
            {
                return _selectedPost;
            }
            set
            {
                _selectedPost = value;
                OnPropertyChanged("SelectedPost");
            }
        }

        private void btnCreateAuthor_Click(object sender, RoutedEventArgs e)
        {
            CreateAuthorWindow createAuthorWindow = new CreateAuthorWindow(_engine);
            _engine.ExecuteTransaction(()=>createAuthorWindow.ShowDialog()); // creating instances must be in a transaction.
        }

        private void btnDeleteAuthor_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedAuthor != null)
            {
                _engine.ExecuteTransaction(()=>
                                           Context.Authors.Remove(SelectedAuthor));
                // Clearing the selection after removal cascades to SelectedBlog and SelectedPost,
                // so nothing is left pointing at the removed author.
                SelectedAuthor = null;
            }
            else
            {
                MessageBox.Show("Please select an author.");
            }
        }

        private void btnCreateBlog_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedAuthor != null)
            {
                CreateBlogWindow createBlogWindow = new CreateBlogWindow(_engine, SelectedAuthor);
                _engine.ExecuteTransaction(()=>createBlogWindow.ShowDialog()); // creating instances must be in a transaction.
                // Re-reads the author's Blog after the dialog, so Create shows the new blog and
                // Cancel leaves the old one. Either way SelectedPost is cleared.
                SelectedBlog = SelectedAuthor.Blog;
            }
            else
            {
                MessageBox.Show("Please select an author.");
            }
        }

        private void btnRemoveBlog_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedAuthor != null)
            {
                // Detaching is done by setting the author's Blog to null inside a transaction, and
                // the selection is cleared afterwards to match.
                _engine.ExecuteTransaction(() => SelectedAuthor.Blog = null);
                SelectedBlog = null;
            }
            else
            {
                MessageBox.Show("Please select an author.");
            }
        }

        private void btnCreatePostCategory_Click(object sender, RoutedEventArgs e)
        {
            CreatePostCategoryWindow createPostCategoryWindow = new CreatePostCategoryWindow(_engine);
            _engine.ExecuteTransaction(()=>createPostCategoryWindow.ShowDialog()); // creating instances must be in a transaction.
        }

        private void btnDeletePostCategory_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedPostCategory != null)
            {
                try
                {
                    // If removal throws StateException, its message is shown and the assignment
                    // below is skipped, so the category stays selected.
                    _engine.ExecuteTransaction(()=>
                                               Context.PostCategorys.Remove(SelectedPostCategory));
                    SelectedPostCategory = null;
                }
                catch (StateException se)
                {
                    MessageBox.Show(se.Message);
                }
            }
            else
            {
                MessageBox.Show("Please select a post category.");
            }
        }

        private void btnCreatePost_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedBlog != null)
            {
                CreatePostWindow createPostWindow = new CreatePostWindow(_engine, SelectedBlog);
                _engine.ExecuteTransaction(()=>createPostWindow.ShowDialog()); // creating instances must be in a transaction.
            }
            else
            {
                MessageBox.Show("Please select an author with a blog.");
            }
        }

        private void btnPublishPost_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedPost != null)
            {
                // Only the flag changes; the post stays selected and stays in its blog.
                _engine.ExecuteTransaction(()=>SelectedPost.IsPublished = true);
            }
            else
            {
                MessageBox.Show("Please select a post.");
            }
        }

        private void btnDeletePost_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedPost != null)
            {
                // The post is removed through SelectedBlog.Posts, the list CreatePostWindow added
                // it to, rather than through the context's IEnumerable Posts.
                _engine.ExecuteTransaction(()=>SelectedBlog.Posts.Remove(SelectedPost));
                SelectedPost = null;
            }
            else
            {
                MessageBox.Show("Please select a post.");
            }
        }

        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void mainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing the engine here ties its lifetime to the main window.
            _engine.Close();
        }
    }
}
