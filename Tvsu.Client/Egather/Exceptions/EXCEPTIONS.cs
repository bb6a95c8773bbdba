namespace Tvsu.Egather.Exceptions
{
}
