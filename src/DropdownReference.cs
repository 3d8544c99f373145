/*
 * Form element for a TMP dropdown: activation gives it selection focus, and deactivation closes
 * its list.
 */
using TMPro;

public class DropdownReference : FormElementReference<TMP_Dropdown>
{
    public override void ActivateFormElement()
    {
        base.ActivateFormElement();
        _formElement.Select();
    }

    public override void DesactivateFormElement()
    {
        base.DesactivateFormElement();
        _formElement.Hide();
    }
}
