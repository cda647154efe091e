/*
 * Shows a login dialog that checks the typed user name and password against the authors in the
 * shared DomainModelContext, then reports the outcome through Success for the opener to read after
 * the window closes.
 */
namespace GettingStartedDemo
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DomainModel;

    /// <summary>
    /// Represents a login window.
    /// </summary>
    public partial class LoginWindow : Window
    {
        private readonly DomainModelContext _context;

        /// <summary>
        /// Initializes a new <see cref="LoginWindow"/>.
        /// </summary>
        /// <param name="context">The current <see cref="DomainModelContext"/>.</param>
        public LoginWindow(DomainModelContext context)
        {
            _context = context;
            this.InitializeComponent();
            // Focus can only be set after InitializeComponent, because tbUserName is created by
            // the XAML load.
            this.tbUserName.Focus();
        }

        /// <summary>
        /// Gets a value that determines whether or not the login was successful.
        /// </summary>
        public bool Success { get; private set; }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            var password = this.tbPassword.Password;
            var userName = this.tbUserName.Text;

            // Every author with exactly this name is tried, and one whose stored Password passes
            // PasswordHash.Verify is enough; if none does, Success stays false.
            this.Success = _context.Authors  
                    .Where(it => it.Name == userName)
                    .Any(it => PasswordHash.Verify(password, it.Password));

            if (this.Success == true)
            {
                this.Close();
            }
            else
            {
                // A failed attempt leaves the window open, clearing both fields and refocusing the
                // name box for another try.
                MessageBox.Show("Wrong Credentials");
                this.tbUserName.Text = string.Empty;
                this.tbPassword.Password = string.Empty;
                this.tbUserName.Focus();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Success = false;
            this.Close();
        }
    }
}
