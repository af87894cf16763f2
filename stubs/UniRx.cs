// 替身(stand-in)：代替 UniRx。程式只匯入此命名空間、未使用任何成員，因此為空。
namespace UniRx
{
}
