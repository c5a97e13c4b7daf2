/*
 * Keeps an in-memory list of books that every request shares, seeded with two entries, and exposes
 * it through GET and POST. POST appends the posted books. Both actions work under one static lock
 * and return a copy, so no request sees the list half-changed. Nothing is persisted, so the list
 * returns to its seed when the process restarts.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace TELVOVIO.OpenCloudPrint.WebApi
{
    [ExceptionHandling]
    public class BookController : ApiController
    {
        static ILogFactory log4NetFactory = new Log4NetFactory("Config\\log4net.config", AppDescriptor.AppName);
        static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        // GET api/book
        public List<Book> Get()
        {
            logger.Debug("GET api/book");
            lock (_thisLock)
            {
                // Copying inside the lock means serializing the response cannot race with a
                // concurrent append.
                return _books.ToList();
            }
        }

        // POST api/book
        public List<Book> Post(List<Book> books)
        {
            logger.Debug("POST api/book");
            lock (_thisLock)
            {
                // A missing body binds to null, which adds nothing and just returns the current
                // list; books with an existing Id are appended again.
                if (books != null) _books.AddRange(books);
                return _books.ToList();
            }
        }

        static Object _thisLock = new Object();
        static List<Book> _books = new List<Book>()
        {
            new Book()
            {
                Id = "Id",
                Author = "Author",
                Description = "Description",
                Genre = "Genre",
                Price = 10.55,
                PublishDate = new DateTime(2019,10,2),
                Title = "Title"
            },
              new Book()
            {
                Id = "Id1",
                Author = "Author1",
                Description = "Description1",
                Genre = "Genre1",
                Price = 10.55,
                PublishDate = new DateTime(2019,10,2),
                Title = "Title"
            },
        };
    }
}
