/*
 * Binds the form-cycling handler to TMP input fields and adds no behaviour of its own.
 */
using TMPro;

public class InputFieldActivatorHandler : FormElementActivatorHandler<TMP_InputField>
{
}
