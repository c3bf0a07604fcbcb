// Stand-in for the HOTween tween library: src/ only names its two namespaces in using lines.
namespace Holoville.HOTween { } namespace Holoville.HOTween.Core { }
