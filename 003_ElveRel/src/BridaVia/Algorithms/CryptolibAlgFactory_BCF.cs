/*
 * Builds a key-wrap algorithm by reflection for certificates whose public key algorithm OID is one
 * of two fixed values. It looks up a type by name in the assembly that defines
 * CryptolibAlgFactory. It invokes the first public constructor whose four parameters accept the
 * schema, a bool, the certificate and this factory, passing the stored flag as the bool. Any other
 * OID, a missing type or no matching constructor gives null.
 */
using System;
using System.Reflection;
using BridaVia.KeyStores;
using ArCryptolib;

namespace BridaVia.Algorithms
{
    public class CryptolibAlgFactory_BCF : CryptolibAlgFactory
    {
		/// <summary>
		/// Passed as the second constructor argument of every key-wrap object this factory builds.
		/// </summary>
		private bool _bWithCF = true;

		public CryptolibAlgFactory_BCF(bool bwithCF) : base()
		{
			_bWithCF = bwithCF;
		}

		public bool bWithCF
		{
			get
			{
				return _bWithCF;
			}
		}
		
		public override KeyWrapAlg getWrapAlg(Int32 encSchema, BridaVia.Certificate cert)
		{
			string oid = cert.getPublicKeyAlgOid();
			if (oid.Equals("1.2.804.2.1.1.1.1.3.1.1") || oid.Equals("1.2.804.2.1.1.1.1.3.1.1.1.1"))
			{
				Assembly coreAssembly = typeof(CryptolibAlgFactory).Assembly;
				if (coreAssembly == null) return null;
				Type cwtype = coreAssembly.GetType("BridaVia.Algorithms.KeyWrapDstu4145");
				if (cwtype == null) return null;
				ConstructorInfo[] ctors = cwtype.GetConstructors();
				if (ctors == null || ctors.Length < 1) return null;
				// Constructors are tried in the order reflection returns them, and the first one
				// whose parameters all match wins.
				foreach (ConstructorInfo ctor in ctors)
				{
					ParameterInfo[] pis = ctor.GetParameters();
					if (pis != null && pis.Length == 4)
					{
						if (pis[0].ParameterType.IsAssignableFrom(encSchema.GetType()) &&
							pis[1].ParameterType.IsAssignableFrom(typeof(Boolean)) &&
							pis[2].ParameterType.IsAssignableFrom(cert.GetType()) &&
							pis[3].ParameterType.IsAssignableFrom(this.GetType()))
						{
							return ctor.Invoke(new Object[] {encSchema, bWithCF, cert, this}) 
								as KeyWrapAlg;
						}
					}
				}
			}
			return null;
		}
	}
}
