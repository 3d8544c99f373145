/*
 * Serializable shapes for JsonUtility: date picker lists, country and city lists wrapped under a
 * data field, a generic name list, a registration reply and three user payloads. JsonUtility
 * matches JSON keys to these field names exactly, so renaming a field such as Nombre_ISO or
 * Departamento stops it from being filled or sent.
 */
using System.Collections.Generic;

[System.Serializable]
public class DateData
{
    public List<string> days;
    public List<Month> months;
    public List<string> years;
}

[System.Serializable]
public class Month
{
    public string id;
    public string name;
}
[System.Serializable]
public class Country
{
    public string Nombre_ISO;
}
[System.Serializable]
public class State
{
    public string name;
}
[System.Serializable]
public class City
{
    /// <summary>
    /// Holds a nested State, so in the JSON this field is an object with a name key.
    /// </summary>
    public State Departamento;
    public string Name;
}
[System.Serializable]
public class CityData
{
    public List<City> data;
}
[System.Serializable]
public class CountryData
{
    public List<Country> data;
}
/// <summary>
/// Wraps the list under data because JsonUtility cannot read a top-level array.
/// </summary>
[System.Serializable]
public class ResponseWrapper
{
    public List<StandardData> data;
}

[System.Serializable]
public class StandardData
{
    public string name;
}
[System.Serializable]
public class RegisterResponse
{
    public string message;
}
/// <summary>
/// Full registration body with both parent and child fields; UserOlder keeps the child, location
/// and consent fields without the parent ones, and UserBasicInfo keeps only the first name, email
/// and password.
/// </summary>
[System.Serializable]
public class User
{
    public string parent_email;
    public string parent_phone;
    public string password;
    public string parent_date;
    public string parent_first_name;
    public string parent_last_name;
    public string parent_id_number;
    public string parent_id_type;
    public string representative_relationship;
    public string parent_gender;
    public string socioeconomic_status;
    public string child_first_name;
    public string child_last_name;
    public string child_id_number;
    public string child_date;
    public string child_email;
    public string child_id_type;
    public string child_gender;
    public string country;
    public string state;
    public string city;
    public bool data_consent;
}
[System.Serializable]
public class UserOlder
{
    public string password;
    public string socioeconomic_status;
    public string child_first_name;
    public string child_last_name;
    public string child_id_number;
    public string child_date;
    public string child_email;
    public string child_id_type;
    public string child_gender;
    public string country;
    public string state;
    public string city;
    public bool data_consent;
}
[System.Serializable]
public class UserBasicInfo
{
    public string child_first_name;
    public string child_email;
    public string password;
}
