/*
 * Gives the download contract a default implementation. Each fetch creates a fresh Downloads
 * object, logs an entry line and returns whatever bytes that object produces. Any exception is
 * logged with its details and rethrown, so callers still see the failure. The class is abstract
 * and every contract member is virtual, so a subclass supplies the concrete type and may replace
 * single steps such as Popup. A plain ResponseException holder for error text sits beside it.
 */
using System;

using log4net;
using log4net.Config;

namespace LorbeRo.Common
{
    public abstract class Pull : IPull
    {
        #region Class Members and Constructors
        
        /// <summary>
        /// One logger per instance, named after Pull, so subclasses also log under the Pull
        /// category.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(typeof(Pull));

        #endregion
        #region Public Methods
        /// <summary>
        /// Only url, VendorId, UserId and Password reach Downloads; Company is part of the
        /// signature but is not forwarded.
        /// </summary>
        public virtual Byte[] SalesOrders(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                // A new Downloads per call, so no state is carried from one fetch to the next.
                var download=new Downloads();

                log.InfoFormat("Prompt SalesOrders Upload Entity");

                return download.SalesOrders(url, VendorId, UserId, Password);
            }
            catch (Exception ex)
            {
                // Logged before rethrowing, so the failure appears in the log even if the caller
                // later handles it.
                log.InfoFormat("Prompt SalesOrders  Exception {0}", ex);

                throw ex;
            }
           
        }
        public virtual Byte[] Invoices(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                var download=new Downloads();

                log.InfoFormat("Prompt Invoices Upload Entity");

                return download.Invoices(url, VendorId, UserId, Password);
            }
            catch (Exception ex)
            {
                log.InfoFormat("Prompt Invoices  Exception {0}", ex);

                throw ex;
            }
           
        }
        /// <summary>
        /// Reports a batch back through Downloads; it returns nothing, so a failure shows only as a
        /// thrown exception.
        /// </summary>
        public virtual void ConfirmDownload(string url, string VendorId, string Batch)
        {
            try
            {
                var download=new Downloads();

                log.InfoFormat("Prompt Common ConfirmDownload Upload Entity");

                 download.ConfirmDownload(url, VendorId, Batch);
            }
            catch (Exception ex)
            {
                log.InfoFormat("Prompt Common ConfirmDownload Exception {0}", ex);

                throw ex;
            }
           
        }

        public void ShowBallonToolTip(string TitleText, string ContentText)
        {
            
        }

        /// <summary>
        /// Returns true without showing anything unless a subclass overrides it.
        /// </summary>
        public virtual bool Popup(string TitleText, string ContentText)
        {
            return true;
        }
        public virtual Byte[] DebitNotes(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                var download=new Downloads();

                log.InfoFormat("Prompt Common DebitNotes Upload Entity");

                return download.DebitNotes(url, VendorId, UserId, Password);
            }
            catch (Exception ex)
            {
                log.InfoFormat("Prompt Common DebitNotes Exception {0}", ex);

                throw ex;
            }
           
        }

        public virtual Byte[] Receipts(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                var download=new Downloads();

                log.InfoFormat("Prompt Common Receipts Upload Entity");

                return download.Receipts(url, VendorId, UserId, Password);
            }
            catch (Exception ex)
            {
                log.InfoFormat("Prompt Common Receipts Exception {0}", ex);

                throw ex;
            }
           
        }





        /// <summary>
        /// Not part of the pull contract, so it is reachable only through a Pull reference or a
        /// subclass.
        /// </summary>
        public virtual Byte[] ManualReceipts(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                var download=new Downloads();

                log.InfoFormat("Prompt Common ManualReceipts Upload Entity");

                return download.ManualReceipts(url, VendorId, UserId, Password);
            }
            catch (Exception ex)
            {
                log.InfoFormat("Prompt Common Receipts Exception {0}", ex);

                throw ex;
            }
           
        }

        public virtual Byte[] Payments(string url, string VendorId, string UserId, string Password, string Company = null)
        {
            try
            {
                var download=new Downloads();

                log.InfoFormat("Prompt Common Payments Upload Entity");

                return download.Payments(url, VendorId, UserId, Password);
            }
            catch (Exception ex)
            {
                log.InfoFormat("Prompt Common Payments Exception {0}", ex);

                throw ex;
            }
           
        }

        #endregion
    }

    /// <summary>
    /// Only settable properties; it does not derive from Exception, so it cannot be thrown or
    /// caught as one.
    /// </summary>
    public class ResponseException
    {
        #region Properties

        public string Message { get; set; }

        public string ExceptionMessage { get; set; }

        public string StackTrace { get; set; }

        #endregion
    }

}
