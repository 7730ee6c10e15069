/*
 * Keeps one process-wide VideoXpert login that all callers share. ConnectToDVR returns the cached
 * VXSystem if there is one. Otherwise it creates a system, logs in, writes the outcome to Trace,
 * and keeps the system on Success or GracePeriodActive. Any other result clears the cache and
 * returns null, so a later call tries again. The whole check-and-login runs under one lock, so
 * concurrent callers cannot create two systems.
 */
using System;
using System.Diagnostics;
using VxSdkNet;
using VxSdkNet.Results;

namespace CCVMSVxSDKIntegration
{
    static class ConnectionManager
    {
        private const string SdkKey = "YOUR_SDK_KEY";
        /// <summary>
        /// This is passed to every VXSystem created below.
        /// </summary>
        private const string _licenseKey = "YOUR_LICENSE_KEY";
        private static Object _loggedInSystemLock = new Object();
        /// <summary>
        /// A null value means there is no successful login yet or the last attempt failed.
        /// </summary>
        private static VXSystem _loggedInSystem = null;

        /// <summary>
        /// Once a login is cached, the ip, username and password are ignored. Callers must handle a
        /// null return.
        /// </summary>
        public static VXSystem ConnectToDVR(string ip, string username, string password)
        {
            // ensure only one system is connected at a time
            lock(_loggedInSystemLock)
            {
                // if already connected return connection
                if (_loggedInSystem != null)
                    return _loggedInSystem;

                // otherwise connect
                _loggedInSystem = new VXSystem(ip, _licenseKey);
                // The login result alone decides whether the new system is kept.
                Results.Value ret = _loggedInSystem.Login(username, password);

                if (ret == Results.Value.Success)
                {
                    Trace.WriteLine(DateTime.Now.ToString() + " Logged into VideoXpert at " + ip);
                }
                else if (ret == Results.Value.GracePeriodActive)
                {
                    Trace.WriteLine(DateTime.Now.ToString() + " Logged into VideoXpert at " + ip + " Warning: License Grace period active");
                    if (_loggedInSystem != null)
                    {
                        // The expiration time is converted to local time before it is formatted
                        // into the warning.
                        DateTime expirationTime = _loggedInSystem.GraceLicenseExpirationTime;
                        Trace.WriteLine(String.Format(@"This system has not been licensed to run this integration.  The grace period for this license is active but will expire on {0} at {1}.  This integration will cease to function if the system remains unlicensed when the grace period expires.", expirationTime.ToLocalTime().ToShortDateString(), expirationTime.ToLocalTime().ToShortTimeString()));
                    }
                    else
                    {
                        Trace.WriteLine(DateTime.Now.ToString() + " Unable to log user " + username + " into VideoXpert at " + ip);
                    }
                }
                else
                {
                    Trace.WriteLine(DateTime.Now.ToString() + " Unable to log user " + username + " into VideoXpert at " + ip);
                    Trace.WriteLine("   result " + ret);
                    // License-related codes get an extra explanatory trace line. Other failures
                    // log only the raw result above.
                    switch (ret)
                    {
                        case Results.Value.LicenseRequired:
                        case Results.Value.LicenseExpired:
                        case Results.Value.NetworkLicenseRequired:
                        case Results.Value.NetworkLicenseExpired:
                        case Results.Value.SystemLicenseExpired:
                        case Results.Value.SystemLicenseRequired:
                        case Results.Value.GlobalGracePeriodActive:
                            Trace.WriteLine(DateTime.Now.ToString() + " License is required or expired.  Code: " + ret.ToString() +
                                            " Please verify the system contains a valid license for the integration");
                            break;
                    }
                    // Clearing the cache keeps a failed system from being returned and lets the
                    // next call log in afresh.
                    _loggedInSystem = null;
                }

                // This is null after a failed login and the shared system otherwise.
                return _loggedInSystem;
            }
        }
    }
}
