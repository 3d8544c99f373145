/*
 * Validates an email in stages and returns false with a Spanish message for the first failed rule:
 * empty, a space, a comma, or a pattern mismatch.
 */
using System;
using System.Text.RegularExpressions;

public static class EmailValidator
{
    private static readonly Regex StrictRegex = new Regex(
        @"^[a-zA-Z0-9_.+-]+@[a-zA-Z0-9-]+\.[a-zA-Z0-9-.]+$", 
        RegexOptions.Compiled | RegexOptions.IgnoreCase
    );

    public static bool IsValidStrict(string email, out string errorMessage)
    {
        // Trimming comes first, so whitespace-only input is reported as empty and the space check
        // only sees inner spaces.
        email = email.Trim();
        errorMessage = "";

        if (string.IsNullOrEmpty(email))
        {
            errorMessage = "El correo está vacío.";
            return false;
        }

        if (email.Contains(" "))
        {
            errorMessage = "El correo no puede contener espacios.";
            return false;
        }

        if (email.Contains(","))
        {
            errorMessage = "El correo no puede contener comas.";
            return false;
        }

        if (!StrictRegex.IsMatch(email))
        {
            errorMessage = "El formato del correo no es válido.";
            return false;
        }
        return true;
    }
}
