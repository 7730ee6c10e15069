/*
 * Checks a license in two steps. An RSA signature over the text's UTF-8 bytes, using SHA-256, is
 * verified against an embedded public key. Only if that passes is the text passed to the DVR
 * license object, and its result is returned. LicensingInfo pairs a license text with its Base64
 * signature, and ThirdPartyInfo supplies one fixed pair.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using CCFTDVRLib;

namespace Zalmelin.Security.CCVMS.Core {
    public class LicensingInfo {
        public readonly string LicenseText;
        public readonly string Checksum;

        public LicensingInfo( string licenseText,
                              string checksum ) {
            LicenseText = licenseText;
            Checksum = checksum;
        }

        /// <summary>
        /// Returns a new object on every access.
        /// </summary>
        public static LicensingInfo ThirdPartyInfo {
            get {
				return new LicensingInfo( "CCVMS SDK", "fCKzhTtfj9K/uNUmcV6Gqmze47H8WIO+BdrR63HoHe+cqeK46NC40n6JHNqi8TEWKQkRPUoANrgW0nmxAPvV42hjkDCQATgvrMF9FhVPSsBmNSa9wPf0aMrVMuKDMMJib9YSGVH1UqdPWLpf052dB+WaZDhbnh+ep74mPx/ezW3UvJZEGQ7IiSvuX87jgoFSsvvQzBgkLKnij2hSlRAU9IwCXIoweCK0N6B9ZX0FUCIO9/5V7CxNWMHxuoDwMuvCZv67GHvC665wrRDs3nVM/IMRKa7lwv5xd9ZhFzne+hkP7FdpBNRdSV6y6GzYzgwUQpaELwo5c64ejIlGOKXSNzRypLPVZHVi7Z9g51nuA3SXptaypIMj/7Ir3hkJ1HCLpoU74Jlzik6cU0AVS4cIOjr3bUmkKP/bI2eFoKP+wL3i/2fpoYot/ABdOUf19chgk3Ut4TTwlY/7ZDyfDWQtR0tx+ot3auvwriVUF3vNhsu0St5IYDwj6bBwwXuoHP7L5ND2SQbRiKDFFIPR34yeWjlMXODTtF6chUtH3UC2nW/7fTswH4WwmKEsb8a90wDNczzjRibsKNV9cnSpHryHx7eFN6p2w8aj71z8auprCGit9plDqgNljZHtpkaYRHkyiIljCbF19m0/Rc7hnUYfJj5FlyKH2Rgbr4r+rmvDKBI=" );
            }
        }
	}

	internal static class LicensingAPI {
		private const string rsaPublicKey = "<RSAKeyValue>\r\n" + 
					"                <Modulus>\r\n" + 
					"                    vVF5CElGqxKDA/pqs7I+PWg7kTa8bhdealx+ssIQipS+NPlJ1Zmo/NNaCaSyQsgoGHYNBLRBuXPK6Fi3VJn7pZtkyAfdqLixoImv0S+hLCyDsK9BGuN9i1A+J26wYNAKbwZrAU6Sx/yQ0qeMuiyl9p5tLB1axqRskPgPyYAp06j1LwG4BjhF52ZNRFqf7TyhmIdQDW+ESu90kNutHpo19FhioYAK7j7B56NqypReL7wyLyuyOoOfxhwr88Ijk9wFxrL1lx1QjdNstkDoTh/m/m52fN1vtyJT5tlCMMC7Yqt9CkNHVkc5REaCp+tAa6y4vwuw9t+Bz7esGf/C1lqanhPbL+JRZQIpnlDXg9i+Sg9BPFFvInmlE1+sMJreV5EUMtiJ49tdTX9R5T+r6f8YRnPTml1M9qqxYEH5qE9oSWEp9pNXryyFzuXfXwC92bOjFZNUigj6URr6cIrIL0co3+typx6rB5CA+yjHKDUTx0SxjfdR2u4GBL6i/pwJUbH31i8N3UMZ2kx44wv0ack1IgOJrA6z9BzAWBv71d2tsXVKoBS8t8AY5FN1FFe2JWfMeLq9say4x26usvMrsQY5f2Yqy/oddnfZIOmCBrJJoEE53LIzv5gHF7DJVhodF8NKwQUwX7w4CiRZy2UkaiXhm7T7oc/LYEapFtlKQ6L+tq0=</Modulus>\r\n" + 
					"                <Exponent>AQAB</Exponent>\r\n" + 
					"              </RSAKeyValue>";

		public static int IsLicenseValid( IDVRLicense lic, LicensingInfo info, Type viewerType ) {
			using( var RSA = new RSACryptoServiceProvider() ) {
				// The key comes only from the XML below and is not kept in the key store, so the
				// provider holds only a public key and can only verify.
				RSA.PersistKeyInCsp = false;
				RSA.FromXmlString( rsaPublicKey);
				var plaintextBytes = Encoding.UTF8.GetBytes( info.LicenseText );
				// A checksum that is not valid Base64 throws FormatException here instead of
				// returning 0.
				var valid = RSA.VerifyData( plaintextBytes, "SHA256", Convert.FromBase64String( info.Checksum ) );
				if( !valid ) {
					return 0;
				}

				// A return of 0 also covers a failed signature check, so callers cannot tell the
				// two failures apart from 0 alone.
				return lic.isDVRLicensed( info.LicenseText );
			}
		}
	}
}
