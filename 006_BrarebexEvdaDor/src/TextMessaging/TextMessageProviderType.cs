namespace Brarebex.EvdaDor.TextMessaging
{
    /// <summary>
    /// The services text messages can be sent through.
    /// </summary>
    public enum TextMessageProviderType
    {
        AnySms,

        CmTelecom,

        TynTec,

        WhateverMobile
    }
}
