/* Stand-in for the two functions of the Windows library user32 that the plug-in's drop-down list calls
   (ToolTipComboBox): this windowing system has no Win32 combo-box parts to report, so both answer FALSE. */
typedef struct { int left, top, right, bottom; } RECT;

int GetComboBoxInfo(void *hwndCombo, void *info)
{
    return 0;
}

int GetClientRect(void *hwnd, RECT *rect)
{
    rect->left = rect->top = rect->right = rect->bottom = 0;
    return 0;
}
