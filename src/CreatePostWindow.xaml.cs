/*
 * Dialog that creates a Post in a given blog from the heading and content text, with a category
 * chosen from the context's PostCategorys. The category list and the chosen category are public
 * properties of the window. btnCreate_Click copies the chosen category onto the post and adds the
 * post to the blog's Posts.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GettingStartedDemo.DomainModel;
using Technewlogic.ObjectLounge;

namespace GettingStartedDemo
{
    /// <summary>
    /// Interaction logic for CreatePostWindow.xaml
    /// </summary>
    public partial class CreatePostWindow : Window
    {
        readonly Engine<DomainModelContext> _engine;
        private readonly Blog _blog;

        public CreatePostWindow(Engine<DomainModelContext> engine, Blog blog)
        {
            _engine = engine;
            _blog = blog;
            InitializeComponent();
            tbHeading.Focus();
        }

        public IEnumerable<PostCategory> PostCategorys
        {
            get {return _engine.ApplicationContext.PostCategorys;}
        }

        public PostCategory SelectedPostCategory { get; set; }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            var newPost = _engine.CreateInstance<Post>();
            newPost.Heading = tbHeading.Text;
            newPost.Content = tbContent.Text;
            // SelectedPostCategory stays null if no category was picked, and the post is then
            // created without one.
            newPost.PostCategory = SelectedPostCategory;            
            _blog.Posts.Add(newPost);
            Close();
        }
    }
}
