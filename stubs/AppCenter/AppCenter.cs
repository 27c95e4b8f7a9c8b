// Stand-in for the Microsoft App Center SDK (analytics and crash reporting, not served): only the
// members the app calls. Start records which services were asked for and TrackError the errors
// handed to it; nothing is sent anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static List<Type> StartedServices { get; } = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            StartedServices.AddRange(services);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static List<Exception> TrackedErrors { get; } = new List<Exception>();

        public static void TrackError(Exception exception)
        {
            TrackedErrors.Add(exception);
        }
    }
}
