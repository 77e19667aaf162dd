/*
 * Gives data-contract items an RSA signature over a byte token that each subclass builds from its
 * own fields. OpenKey registers a key in a static table under any caller-chosen object. Sign and
 * Verify then look up that same object to find the key. NewKey makes a fresh 2048-bit pair as XML
 * strings that OpenKey can load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.ComponentModel;

namespace Weltezo.Acw.UsbExpert
{
	[DataContract]
	public abstract class AcwSigning
	{
		protected abstract byte[] Token { get; }

		///<summary>
		///Gets/sets the Signature.
		///</summary>
		[DataMember]
		[Browsable(false)]
		public byte[] Signature { get; set; }

		/// <summary>
		/// Shared by every instance. A key opened under one object is only found by Sign or Verify
		/// calls that pass that same object.
		/// </summary>
		static Dictionary<object, RSACryptoServiceProvider> keyStore = new Dictionary<object, RSACryptoServiceProvider>();

		public static void OpenKey(object signingVerifyObject, string key)
		{
			var csp = new RSACryptoServiceProvider(new CspParameters { Flags = CspProviderFlags.UseMachineKeyStore });
			csp.FromXmlString(key);
			keyStore[signingVerifyObject] = csp;
		}

		public void Sign(object signingVerifyObject)
		{
			RSACryptoServiceProvider csp;

			// With no key under this object, Sign does nothing and Signature keeps whatever value
			// it had.
			if (keyStore.TryGetValue(signingVerifyObject, out csp))
			{
				Signature = csp.SignHash(Token, null);
			}
		}

		public bool Verify(object signingVerifyObject)
		{
			if (Signature == null) return false;

			RSACryptoServiceProvider csp;
			bool verified;

			// False when no key is registered for the object, because the && skips VerifyHash.
			verified =
				keyStore.TryGetValue(signingVerifyObject, out csp) &&
				csp.VerifyHash(Token, null, Signature);

			return verified;
		}

		public static void NewKey(out string privateKey, out string publicKey)
		{
			CspParameters csp = new CspParameters();
			csp.Flags = CspProviderFlags.UseMachineKeyStore;
			var rsa = new RSACryptoServiceProvider(2048, csp);
			// The true argument includes the private parameters, so only this string can sign; the
			// false one can only verify.
			privateKey = rsa.ToXmlString(true);
			publicKey = rsa.ToXmlString(false);
		}
	}
}
