using System;

/// <summary>
/// The languages that the localization bundles name.
/// </summary>
public enum Language
{
    English,
    Russian,
    German
}

public class LocalizationManager : BaseGenericSingleton<LocalizationManager>
{
    public class LocalizationArgs : EventArgs
    {
        public Language Language { get; set; }
    }

    private Language currentLanguage;

    public event EventHandler<LocalizationArgs> Localize;

    /// <summary>
    /// Setting a new language raises Localize.
    /// </summary>
    public Language CurrentLanguage
    {
        get { return currentLanguage; }
        set
        {
            if (currentLanguage != value)
            {
                currentLanguage = value;
                if (Localize != null)
                    Localize(this, new LocalizationArgs { Language = value });
            }
        }
    }
}
