/*
 * Form element on an input field that also opens the TMP_Dropdown on the same GameObject when
 * activated and closes it when deactivated.
 */
using TMPro;

public class DropdownInInputfieldReference : FormElementReference<TMP_InputField>
{
    private TMP_Dropdown _dropDown;

    public override void ActivateFormElement()
    {
        base.ActivateFormElement();
        _dropDown.Show();
    }

    public override void DesactivateFormElement()
    {
        base.DesactivateFormElement();
        _dropDown.Hide();
    }

    protected override void GetFormElement()
    {
        base.GetFormElement();

        // The base fetches the input field; this fetches the dropdown once and keeps it.
        if(_dropDown == null)
        {
            _dropDown = GetComponent<TMP_Dropdown>();
        }
    }
}
