namespace CsCore
{
    public class OneGateUserInfo
    {
        public string UserId { get; set; }
        public string EmployeeId { get; set; }
        public string Surname { get; set; }
        public string GivenName { get; set; }
        public string Mail { get; set; }
    }
}
