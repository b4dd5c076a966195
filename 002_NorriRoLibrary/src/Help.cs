namespace QuasaVex
{
}
