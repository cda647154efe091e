/*
 * xUnit tests that run the jobs of the windows against an engine on a fresh temporary store file
 * per test, and mostly check persistence by closing and reopening the engine on the same file. The
 * constructor creates the engine, and Dispose closes it before deleting the file, because the
 * engine holds the file exclusively. The helpers mirror the window handlers, each opening its own
 * transaction, so a test is a sequence of committed transactions followed by assertions on the
 * reopened context.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GettingStartedDemo.DomainModel;
using Technewlogic.ObjectLounge;
using Xunit;

namespace GettingStartedDemo.Tests
{
    /// <summary>
    /// The jobs of the windows, called on the domain model and the engine as the windows call them.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// A new random name per instance keeps tests from sharing a store.
        /// </summary>
        readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
        Engine<DomainModelContext> _engine;

        public JobTests()
        {
            _engine = EngineFactory.CreateEngine(_path, new DomainModelContext());
        }

        DomainModelContext Context
        {
            get { return _engine.ApplicationContext; }
        }

        public void Dispose()
        {
            _engine.Close();
            File.Delete(_path);
        }

        void Reopen()
        {
            // Close must come first; the engine locks the file, so a second one on the same path
            // would throw.
            _engine.Close();
            _engine = EngineFactory.CreateEngine(_path, new DomainModelContext());
        }

        // MainWindow.InitializeObjectLounge
        void Seed()
        {
            // Seeding is skipped when the demo author already exists, so it adds it once per
            // store.
            if (!Context.Authors.Any(it => it.Name == "Demo"))
            {
                _engine.ExecuteTransaction(() =>
                {
                    var author = _engine.CreateInstance<Author>();
                    author.Name = "Demo";
                    author.Password = PasswordHash.Create("Demo123");
                    Context.Authors.Add(author);
                });
            }
        }

        // LoginWindow.btnLogin_Click
        bool Login(string userName, string password)
        {
            // Login succeeds only if some author with the name has a stored hash that verifies the
            // password.
            return Context.Authors.Where(it => it.Name == userName).Any(it => PasswordHash.Verify(password, it.Password));
        }

        // CreatePostCategoryWindow.btnCreate_Click inside MainWindow.btnCreatePostCategory_Click
        PostCategory CreatePostCategory(string name)
        {
            PostCategory newPostCategory = null;
            _engine.ExecuteTransaction(() =>
            {
                newPostCategory = _engine.CreateInstance<PostCategory>();
                newPostCategory.Name = name;
                _engine.ApplicationContext.PostCategorys.Add(newPostCategory);
            });
            return newPostCategory;
        }

        // CreateBlogWindow.btnCreate_Click inside MainWindow.btnCreateBlog_Click
        Blog CreateBlog(Author author)
        {
            _engine.ExecuteTransaction(() =>
            {
                var newBlog = _engine.CreateInstance<Blog>();
                newBlog.Name = "Notes";
                // No collection add is needed: the blog is reached through the author, and the
                // commit sets its master reference and puts it into the owned collection.
                author.Blog = newBlog;
            });
            // Read after ExecuteTransaction returns, when the commit has already run.
            return author.Blog;
        }

        // CreatePostWindow.btnCreate_Click inside MainWindow.btnCreatePost_Click
        Post CreatePost(Blog blog, PostCategory category)
        {
            Post newPost = null;
            _engine.ExecuteTransaction(() =>
            {
                newPost = _engine.CreateInstance<Post>();
                newPost.Heading = "Hello";
                newPost.Content = "First post";
                newPost.PostCategory = category;
                // Adding to the blog's posts is enough for the post to be stored; the category is
                // only referenced.
                blog.Posts.Add(newPost);
            });
            return newPost;
        }

        static string Id(object entity)
        {
            // Reads the private _id field directly to compare with the identities in engine
            // messages.
            return entity.GetType().GetField("_id", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(entity).ToString();
        }

        Author SeededAuthorWithPost(PostCategory category)
        {
            Seed();
            var author = Context.Authors.Single();
            CreatePost(CreateBlog(author), category);
            return author;
        }

        [Fact]
        public void Start_SeedsDemoOnceAndLocksTheStore()
        {
            Seed();
            // The store is still open, so a second engine on the same path fails.
            Assert.Throws<IOException>(() => EngineFactory.CreateEngine(_path, new DomainModelContext()));
            _engine.Close();
            // The password text must not appear in the store file; only what PasswordHash.Create
            // returned is saved.
            Assert.DoesNotContain("Demo123", File.ReadAllText(_path));
            Reopen();
            // A second Seed after reopening must find the stored author and add none.
            Seed();

            Assert.Single(Context.Authors);
            Assert.True(Login("Demo", "Demo123"));
            Assert.False(Login("Demo", "wrong"));
        }

        [Fact]
        public void CreateAuthorAndCreatePostCategory_AreStored()
        {
            _engine.ExecuteTransaction(() =>
            {
                var newAuthor = _engine.CreateInstance<Author>();
                newAuthor.Name = "Ann";
                newAuthor.Password = PasswordHash.Create("secret");
                _engine.ApplicationContext.Authors.Add(newAuthor);
            });
            CreatePostCategory("News");
            Reopen();

            Assert.Equal("Ann", Context.Authors.Single().Name);
            Assert.True(Login("Ann", "secret"));
            Assert.False(Login("Ann", "Secret"));
            _engine.Close();
            Assert.DoesNotContain("secret", File.ReadAllText(_path));
            Reopen();
            Assert.Equal("News", Context.PostCategorys.Single().Name);
        }

        [Fact]
        public void CreateInstance_OutsideATransactionThrows()
        {
            Assert.Throws<InvalidOperationException>(() => _engine.CreateInstance<Author>());
        }

        [Fact]
        public void CreateBlogAndRemoveBlog_RemovesTheBlogAndItsPosts()
        {
            var author = SeededAuthorWithPost(null);
            // The commit pointed the new blog's back reference at its owner.
            Assert.Same(author, author.Blog.Author);

            // Clearing the composition leaves the blog and its posts unreachable, so the commit
            // drops them and empties the owned collections.
            _engine.ExecuteTransaction(() => author.Blog = null);
            Assert.Empty(Context.Blogs);
            Assert.Empty(Context.Posts);
            Reopen();

            Assert.Null(Context.Authors.Single().Blog);
            Assert.Empty(Context.Blogs);
            Assert.Empty(Context.Posts);
        }

        [Fact]
        public void CreatePublishAndDeletePost_AreStored()
        {
            var category = CreatePostCategory("News");
            var post = SeededAuthorWithPost(category).Blog.Posts.Single();
            // The post appears in the owned Posts collection after the commit, as the same
            // instance.
            Assert.Same(post, Context.Posts.Single());
            _engine.ExecuteTransaction(() => post.IsPublished = true);
            Reopen();

            var stored = Context.Posts.Single();
            // After reopening, references resolve to the instances held in the collections, not
            // copies.
            Assert.Same(Context.Blogs.Single(), stored.Blog);
            Assert.Same(Context.PostCategorys.Single(), stored.PostCategory);
            Assert.True(stored.IsPublished);
            // CreationDate must survive the round trip through the store unchanged.
            Assert.Equal(post.CreationDate, stored.CreationDate);

            // Removing the post from its owning list deletes it.
            _engine.ExecuteTransaction(() => stored.Blog.Posts.Remove(stored));
            Reopen();
            Assert.Empty(Context.Blogs.Single().Posts);
            Assert.Empty(Context.Posts);
        }

        [Fact]
        public void DeleteAuthor_RemovesItsBlogAndPosts()
        {
            var author = SeededAuthorWithPost(null);
            // Removing the root entity removes everything its compositions held.
            _engine.ExecuteTransaction(() => Context.Authors.Remove(author));
            Assert.Empty(Context.Blogs);
            Reopen();

            Assert.Empty(Context.Authors);
            Assert.Empty(Context.Blogs);
            Assert.Empty(Context.Posts);
        }

        [Fact]
        public void DeletePostCategory_IsRefusedWhileAPostUsesIt()
        {
            // A first category puts the refused one at index 1, so the test can check that the
            // rollback keeps order.
            CreatePostCategory("First");
            var category = CreatePostCategory("News");
            var post = SeededAuthorWithPost(category).Blog.Posts.Single();
            var categories = Context.PostCategorys;

            // The post still references the category, so the aggregation check fails the commit
            // and the message names both identities.
            var refused = Assert.Throws<StateException>(() => _engine.ExecuteTransaction(() => Context.PostCategorys.Remove(category)));
            Assert.Contains(Id(category), refused.Message);
            Assert.Contains(Id(post), refused.Message);
            // The rollback changes the same collection instance instead of replacing it.
            Assert.Same(categories, Context.PostCategorys);
            Assert.Same(category, Context.PostCategorys[1]);
            Reopen();
            Assert.Equal(new[] { "First", "News" }, Context.PostCategorys.Select(it => it.Name));

            var stored = Context.PostCategorys[1];
            // Clearing the reference in its own transaction lets the next removal commit.
            _engine.ExecuteTransaction(() => Context.Posts.Single().PostCategory = null);
            _engine.ExecuteTransaction(() => Context.PostCategorys.Remove(stored));
            Reopen();
            Assert.Equal("First", Context.PostCategorys.Single().Name);
        }

        [Fact]
        public void ExecuteTransaction_PutsBackWhatAFailingActionChanged()
        {
            Seed();
            var demo = Context.Authors.Single();

            // The rename, the new blog and the new author are all made before the action throws.
            Assert.Throws<InvalidOperationException>(() => _engine.ExecuteTransaction(() =>
            {
                demo.Name = "Changed";
                demo.Blog = _engine.CreateInstance<Blog>();
                Context.Authors.Add(_engine.CreateInstance<Author>());
                throw new InvalidOperationException("cancelled");
            }));

            // All three changes are undone: the name is read back, the extra author leaves the
            // root collection and the blog reference is cleared.
            Assert.Equal("Demo", demo.Name);
            Assert.Same(demo, Context.Authors.Single());
            Assert.Null(demo.Blog);
        }
    }
}
