/*
 * Dialog that creates a PostCategory named from the text box and adds it to the context's
 * PostCategorys list when Create is clicked. Cancel just closes the dialog.
 */
using System.Windows;
using Technewlogic.ObjectLounge;
using GettingStartedDemo.DomainModel;

namespace GettingStartedDemo
{
    public partial class CreatePostCategoryWindow : Window
    {
        readonly Engine<DomainModelContext> _engine;

        public CreatePostCategoryWindow(Engine<DomainModelContext> engine)
        {
            _engine = engine;
            InitializeComponent();
            tbName.Focus();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            var newPostCategory = _engine.CreateInstance<PostCategory>();
            newPostCategory.Name = tbName.Text;
            // Without this Add the new category would not appear in PostCategorys, which
            // CreatePostWindow offers for selection.
            _engine.ApplicationContext.PostCategorys.Add(newPostCategory);
            Close();
        }
    }
}
