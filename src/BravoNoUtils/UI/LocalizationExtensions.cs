using I2.Loc;
using UnityEngine;

// Localized texts through the I2 components on (or under) a component's object.
// Global namespace: its users import BravoNo, BravoNo.UI or neither.
public static class LocalizationExtensions
{
    public static Localize LocalizeComponent(this Component self)
    {
        return self.GetComponentInChildren<Localize>(true);
    }

    public static LocalizationParamsManager LocalizeParamsComponent(this Component self)
    {
        return self.GetComponentInChildren<LocalizationParamsManager>(true);
    }

    public static void SetLocalizedTerm(this Component self, string term)
    {
        self.LocalizeComponent().SetTerm(term);
    }

    public static void SetLocalizedParam(this Component self, string parameterName, string value)
    {
        self.LocalizeParamsComponent().SetParameterValue(parameterName, value);
    }

    public static void SetLocalizationEnabled(this Component self, bool isEnabled)
    {
        var localize = self.LocalizeComponent();
        if (localize != null)
        {
            localize.enabled = isEnabled;
        }
    }

    // The translated text for an error key (Errors/KEY), or the key when it has none.
    public static string ToErrorText(this string self)
    {
        return LocalizationManager.GetTranslation("Errors/" + self) ?? self;
    }
}
