/*
 * Receives one environment's feature flags from JSON. Newtonsoft fills the private fields by their
 * JsonProperty names, and only the authentication flag can be read from outside, through
 * Authentication. A default instance has every flag false.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class MsConfigComponents
{
    [JsonProperty(PropertyName = "notes")]
    private bool _notes;
    [JsonProperty(PropertyName = "bookmark")]
    private bool _bookmark;
    [JsonProperty(PropertyName = "activitylastaccess")]
    private bool _activitylastaccess;
    [JsonProperty(PropertyName = "booklastaccess")]
    private bool _booklastaccess;
    [JsonProperty(PropertyName = "annotations")]
    private bool _annotations;
    [JsonProperty(PropertyName = "calendar")]
    private bool _calendar;
    [JsonProperty(PropertyName = "notifications")]
    private bool _notifications;
    [JsonProperty(PropertyName = "authentication")]
    private bool _authentication;
    [JsonProperty(PropertyName = "calendarmeetings")]
    private bool _calendarmeetings;

    public bool Authentication { get { return _authentication; } }
}
