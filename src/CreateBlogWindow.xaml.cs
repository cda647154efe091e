/*
 * Dialog that creates a Blog for the author it was given and attaches the blog by setting that
 * author's Blog property. The caller shows it inside a transaction, so the changes made by Create
 * happen there.
 */
using System.Windows;
using System.Windows.Controls;
using Technewlogic.ObjectLounge;
using GettingStartedDemo.DomainModel;

namespace GettingStartedDemo
{
    /// <summary>
    /// Interaction logic for CreateBlogWindow.xaml
    /// </summary>
    public partial class CreateBlogWindow : Window
    {
        readonly Engine<DomainModelContext> _engine;
        private readonly Author _author;

        public CreateBlogWindow(Engine<DomainModelContext> engine, Author author)
        {
            _engine = engine;
            _author = author;
            InitializeComponent();
            tbName.Focus();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            var newBlog = _engine.CreateInstance<Blog>();
            newBlog.Name = tbName.Text;
            // The blog is linked through the author rather than added to a context collection, and
            // it replaces any blog the author already had.
            _author.Blog = newBlog;
            Close();
        }
    }
}
