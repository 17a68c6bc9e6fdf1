/*
 * Provides a single lazily created manager that owns one instance of each updater and serialises
 * sync and export requests. Every public method takes the same lock, so a second caller waits
 * until the running operation ends. Customer and vendor exports delegate to their updater's Sync.
 */
namespace SolraZo.Updater
{
    public class UpdaterMgr
    {
        #region singleton stuff
        private static UpdaterMgr _Instance;

        /// <summary>
        /// Private, so instances come only through Instance; the updaters are built once and reused
        /// by every call.
        /// </summary>
        private UpdaterMgr()
        {
            invoicePaymentsUpdater = new InvoicePaymentsUpdater();
            exportVendorinvoiceUpdater = new ExportVendorinvoiceUpdater();
            exportCustomerUpdater = new ExportCustomerUpdater();
            exportVendorUpdater = new ExportVendorUpdater();            
        }

        public static UpdaterMgr Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new UpdaterMgr();
                }
                return _Instance;
            }            
        }
        #endregion
        #region singleton utils
        private InvoicePaymentsUpdater invoicePaymentsUpdater;
        private ExportVendorinvoiceUpdater exportVendorinvoiceUpdater;
        private ExportCustomerUpdater exportCustomerUpdater;
        private ExportVendorUpdater exportVendorUpdater;
        #endregion
        /// <summary>
        /// One lock object guards all operations, so at most one runs at a time per manager.
        /// </summary>
        private object SyncLock = new object();

        public void Sync()
        {
            lock(SyncLock)
            {
                
            }
        }

        public void SyncPayments()
        {
            lock (SyncLock)
            {
                
            }
        }

        public void ExportVendorinvoices()
        {
            lock (SyncLock)
            {
                
            }
        }

        public void ExportCustomers()
        {
            lock (SyncLock)
            {
                exportCustomerUpdater.Sync();
            }
        }

        public void ExportVendors()
        {
            lock (SyncLock)
            {
                exportVendorUpdater.Sync();
            }
        }
    }
}
