/*
 * Resolves a type name through Reflector and instantiates it as a database provider.
 */
using System;
using Mivenor.Common.Reflection;
using Mivenor.Data;

namespace Mivenor.Data{
	public class DatabaseProviderFactory{
        public static IDatabaseProvider GetProvider(string providerTypeName){
			try{
				return (IDatabaseProvider) Activator.CreateInstance(Reflector.GetType(providerTypeName));
			}
            catch(Exception) {
                throw new DataInterfaceException("An exception occurred trying to initialize the DatabaseProvider type {0}. Please ensure the class is spelled correctly and includes the assembly name.", providerTypeName);
            }
		}
	}
}
