/*
 * Form element for a TMP input field: activation starts text editing in it, and deactivation ends
 * it.
 */
using TMPro;

public class InputFieldReference : FormElementReference<TMP_InputField>
{
    public override void ActivateFormElement()
    {
        base.ActivateFormElement();
        _formElement.ActivateInputField();
    }

    public override void DesactivateFormElement()
    {
        base.DesactivateFormElement();
        _formElement.DeactivateInputField();
    }
}
