/*
 * List an order's states; NoPayment has the spaced Description "No Payment".
 */
using System.ComponentModel;

namespace Shared.Enums;

public enum OrderStatus
{
    Pending,
    [Description("No Payment")]
    NoPayment,
    Paid,
    Cancelled,
    Rejected,
    Monitoring,
    Failed,
}
