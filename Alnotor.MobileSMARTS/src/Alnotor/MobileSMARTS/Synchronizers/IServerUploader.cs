namespace Alnotor.MobileSMARTS.Synchronizers
{
	/// <summary>
	/// Класс, позволяеющий отправлять документы на сервер из формата для мобильной разработки
	/// </summary>
	public interface IServerUploader
	{
		/// <summary>
		/// Отправляет документ на сервер из памяти
		/// </summary>
		/// <param name="document">Строка, содержащая документ</param>
		/// <returns>bool - результат выполнения операции</returns>
		bool SendDocument( string document );

		/// <summary>
		/// Отправляет лицензию для клиента на сервер
		/// </summary>
		/// <param name="licenseFileName">Имя файла лицензии (нужно только для сохранения на сервере)</param>
		/// <param name="licContent">Содержимое файла лицензии</param>
		/// <returns></returns>
		bool AddLicense( string licenseFileName, string licContent );
	}
}
