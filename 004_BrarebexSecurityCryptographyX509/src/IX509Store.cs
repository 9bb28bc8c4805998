/*
 * Declares a disposable certificate store that takes certificates as objects but removes them by
 * thumbprint string, one at a time or in bulk.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.Security.Cryptography.X509Certificates
{
	public interface IX509Store : IDisposable
	{
		void AddRange(IEnumerable<X509Certificate2> certificates);
		void Add(X509Certificate2 certificate);
		void RemoveRange(IEnumerable<String> thumbprints);
		void Remove(String thumbprint);
		/// <summary>
		/// Hides IDisposable.Dispose with an identical signature.
		/// </summary>
		new void Dispose();

		void Clear();

	} //interface IX509Store

} //namespace Brarebex.Security.Cryptography.X509Certificates
