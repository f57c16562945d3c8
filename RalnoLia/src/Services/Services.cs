using System;
using System.Collections.Generic;
using System.Linq;
using Prompt.Data.Entity;
using RalnoLia.Data;

namespace RalnoLia.Services
{
    public interface IProcessingQueueService
    {
        List<ProcessingQueue> GetAll(Func<ProcessingQueue, bool> predicate);

        ProcessingQueue Find(long id);

        void Update(ProcessingQueue row);
    }

    public interface IProductService
    {
        List<Product> GetAll();
    }

    /// <summary>
    /// The processing queue of one company's year file.
    /// </summary>
    public class ProcessingQueueService : IProcessingQueueService
    {
        /// <summary>
        /// Opened by the engine's factory and never disposed here. It stays open as long as the
        /// service is held.
        /// </summary>
        private readonly YearDatabase database;

        public ProcessingQueueService(YearDatabase database)
        {
            this.database = database;
        }

        public List<ProcessingQueue> GetAll(Func<ProcessingQueue, bool> predicate)
        {
            // The whole table is loaded first and the predicate then runs in memory. Any C#
            // condition works, but every row is read.
            return database.ProcessingQueues.ToList().Where(predicate).ToList();
        }

        public ProcessingQueue Find(long id)
        {
            return database.ProcessingQueues.Find(id);
        }

        public void Update(ProcessingQueue row)
        {
            database.ProcessingQueues.Update(row);
        }
    }

    public class ProductService : IProductService
    {
        private readonly YearDatabase database;

        public ProductService(YearDatabase database)
        {
            this.database = database;
        }

        public List<Product> GetAll()
        {
            // Returns every row, including rows with Deleted set.
            return database.Products.ToList();
        }
    }
}
