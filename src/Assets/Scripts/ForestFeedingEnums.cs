/// <summary>A forest feeding customer's life; STATAE_FAILED_ORDER is spelled as the scripts spell it.</summary>
public enum CustomerForestState
{
    NONE,
    STATE_CUSTOMER_IS_READY_TO_START,
    STATE_MOVING_TO_FINAL_POINT,
    STATE_WAITING_ORDER,
    STATE_GET_ORDER,
    STATE_SUCCESSFUL_ORDER,
    STATAE_FAILED_ORDER
}
