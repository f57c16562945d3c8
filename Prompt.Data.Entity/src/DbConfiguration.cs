/*
 * Holds the provider services and the database initializer for subclasses to set; the internal
 * getters return null until each setter has run.
 */
using System;

namespace Prompt.Data.Entity {
	public abstract class DbConfiguration {
		private IDbProviderServices dbProviderServices;
		private IDatabaseInitializer databaseInitializer;

		protected DbConfiguration() { }


		public void SetDbProviderServices(IDbProviderServices services)
		{
			// Null is refused, so once a value is set it can never go back to null.
			if (services == null) {
				throw new ArgumentNullException("services");
			}

			dbProviderServices = services;
		}

		

		public void SetDatabaseInitializer(IDatabaseInitializer initializer) {
			if (initializer == null) {
				throw new ArgumentNullException("initializer");
			}

			databaseInitializer = initializer;
		}

		internal IDatabaseInitializer DatabaseInitializer {
			get { return databaseInitializer; }
		}

		internal IDbProviderServices ProviderServices
		{
			get { return dbProviderServices; }
		}
	}
}
