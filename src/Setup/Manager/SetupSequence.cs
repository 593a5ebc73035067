namespace Setup.Manager
{
    /// <summary>
    /// Step4 is the rollback value; Run only ever assigns Step1 to Step3.
    /// </summary>
    public enum SetupSequence
    {        
        None = 0,
        Step1 = 1, //다운로드
        Step2 = 2, //설치
        Step3 = 3, //후처리 (설정 파일 등)
        Step4 = 4, //Rollback
    }
}
