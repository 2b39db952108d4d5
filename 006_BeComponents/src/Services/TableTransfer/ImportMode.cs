/*
 * Two table-transfer import choices; Replace is the enum's default (zero) value.
 */
namespace BeComponents.Services.TableTransfer;

public enum ImportMode
{
    Replace,
    Append
}
