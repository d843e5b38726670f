// EvneDor push notifications (the maker's own code, missing from the first commit): registers a device for push notifications.
using System.Collections.Generic;

namespace EvneDor.PushNotifications
{
    public class PushNotifier
    {
        public enum PushNotificationPlatform
        {
            GoogleCloud
        }

        // Sends the id that the platform's push service gave this device; the platform goes by its name.
        public class RegisterDevice : FuzzNetRequest
        {
            public string RegistrationId;
            public PushNotificationPlatform Platform;

            public RegisterDevice(string registrationId, PushNotificationPlatform platform)
            {
                RegistrationId = registrationId;
                Platform = platform;
            }

            protected override void SerialiseMembers(Dictionary<string, object> json)
            {
                base.SerialiseMembers(json);
                json["$classname"] = "EvneDor.PushNotifications.PushNotifier.RegisterDevice";
                json["RegistrationId"] = RegistrationId;
                json["Platform"] = Platform.ToString();
            }

            public override void Deserialise(Dictionary<string, object> json)
            {
                RegistrationId = json.GetValueOrDefault<string>("RegistrationId");
                System.Enum.TryParse(json.GetValueOrDefault<string>("Platform"), out Platform);
                base.Deserialise(json);
            }
        }
    }
}
