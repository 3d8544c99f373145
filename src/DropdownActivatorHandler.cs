/*
 * Binds the form-cycling handler to TMP dropdowns and adds no behaviour of its own.
 */
using TMPro;

public class DropdownActivatorHandler : FormElementActivatorHandler<TMP_Dropdown>
{
}
