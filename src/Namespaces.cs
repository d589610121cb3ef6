// Datas/Account.cs, Buff.cs, BuildInfo.cs 의 "using Indices;" 와 Datas/CreatureBase.cs 의 "using Manager;"
// 가 가리키는 네임스페이스. 두 네임스페이스에 속한 클래스는 남아있지 않다.
namespace Indices
{
}

namespace Manager
{
}
