/*
 * Root object handed to the engine, holding the four entity collections. Only Authors and
 * PostCategorys are IList and take Add and Remove. Blogs and posts are reached through Author.Blog
 * and Blog.Posts.
 */
using System.Collections.Generic;
using Technewlogic.ObjectLounge;

namespace GettingStartedDemo.DomainModel
{
    public class DomainModelContext
    {      
        [EntityCollection]
        public IList<Author> Authors { get; private set; }

        [EntityCollection]
        public IEnumerable<Blog> Blogs { get; private set; }

        [EntityCollection]
        public IEnumerable<Post> Posts { get; private set; }

        [EntityCollection]
        public IList<PostCategory> PostCategorys { get; private set; }
    }
}
