using System.Collections.Generic;

/// <summary>
/// 서버 응답
/// </summary>
public class NetworkData
{
    /// <summary>
    /// 서버 오류코드 (0 성공, 음수는 클라이언트에서 정한 통신 오류)
    /// </summary>
    public enum ErrorCode
    {
        NetworkTimeoutPurchaseError = -2,
        NetworkErrorPurchaseError = -1,
        Success = 0,
        OK = Success,
        Ok = Success,
        None = Success,
        Duplicated = 2,
        NotExistNickname = 3,
        NoneTransactionId = 201,
        ReceiptHashError = 202,
        DuplicateTransactionId = 203,
    }

    /// <summary>
    /// 오류코드
    /// </summary>
    public ErrorCode errorCode;

    /// <summary>
    /// 응답 내용
    /// </summary>
    public Dictionary<string, object> items = new Dictionary<string, object>();
}
