#region Base
namespace Weltezo.Personality
{
	/// <summary>
	/// Данные, которые используются всеми элементами в иерархии.
	/// </summary>
	public class SharedInfo
	{
		
		// Public event declarations
		#region public event Locate_ChangedEventHandler Locate_Changed;
		/// Возникающее при изменении свойства "Locate".
		public event Locate_ChangedEventHandler Locate_Changed;
		#endregion
	
		#region public event Effect_ChangedEventHandler Effect_Changed;
		/// Возникающее при изменении свойства "Effect".
		public event Effect_ChangedEventHandler Effect_Changed;
		#endregion
	
		#region public event D4LoadErrorEventHandler D4LoadError;
		/// Возникающее при ошибке загрузки файла описания прибора.
		public event D4LoadErrorEventHandler D4LoadError;
		#endregion
	
		#region public event ChangedEventHandler Changed;
		/// Обший обработчик события о некоторых изменениях.
		public event ChangedEventHandler Changed;
		#endregion
	
		// Public delegate declarations
		#region ChangedEventHandler
		/// Обработчик события "Changed".
		public delegate void ChangedEventHandler();
		#endregion
		#region D4LoadErrorEventHandler
		/// Обработчик события "D4LoadError".
		public delegate void D4LoadErrorEventHandler(object sender, string Description, string Title);
		#endregion
		#region Effect_ChangedEventHandler
		/// Обработчик события "Effect_Changed".
		public delegate void Effect_ChangedEventHandler(object sender);
		#endregion
		#region Locate_ChangedEventHandler
		/// Обработчик события "Locate_Changed".
		public delegate void Locate_ChangedEventHandler(object sender, int Value, int OldValue);
		#endregion
	
		// Public constants
		#region PromptNameFromDisp
		/// Запросить имя у пользователя при добавлении нового прибора.
		public const int PromptNameFromDisp = 0;
		#endregion
		#region NotNameFromDisp
		/// Автоматически назначить имя.
		public const int NotNameFromDisp = 1;
		#endregion
		#region TakeNameFromDisp
		/// Автоматически назначить имя - имя дисплея.
		public const int TakeNameFromDisp = 2;
		#endregion
	
		// Event raisers
		
		#region Raise_Locate_Changed()
		/// Вызывает событие "Locate_Changed".
		public void Raise_Locate_Changed(object sender, int Value, int OldValue)
		  {
			 // Handlers run in the caller's thread, in the order they subscribed. An exception
			 // from one handler stops the rest.
			 if ( (Locate_Changed != null) )
				Locate_Changed(sender, Value, OldValue);
		  }
		#endregion
		
		#region Raise_Effect_Changed()
		/// Вызывает событие "Effect_Changed".
		public void Raise_Effect_Changed(object sender)
		  {
			 if ( (Effect_Changed != null) )
				Effect_Changed(sender);
		  }
		#endregion
		
		#region Raise_D4LoadError()
		/// Вызывает событие "D4LoadError".
		public void Raise_D4LoadError(object sender, string Description, string Title)
		  {
			 if ( (D4LoadError != null) )
				D4LoadError(sender, Description, Title);
		  }
		#endregion
	
		// Public properties
		#region Modified
		/// Разработка D4 была изменена.
		public bool Modified
		  {
			 get
			   {
				  return _Modified;
			   }
			 set
			   {
				  _Modified = value;
				  // Changed fires on every assignment, even when the value is unchanged, unless an
				  // update is open. Inside BeginUpdate/EndUpdate the flag is still stored but the
				  // notice is left for EndUpdate.
				  if ( ((UpdateInProgress <= 0)
							 && (Changed != null)) )
					 Changed();
			   }
		  }
		#endregion
	
		#region Root
		/// Разработка D4.
		public object Root
		  {
			 get
			   {
				  return _Root;
			   }
		  }
		#endregion
	
		#region NameFromDisp
		/// Режим присвоения имён.
		public int NameFromDisp
		  {
			 get
			   {
				  return _NameFromDisp;
			   }
			 // The value is not checked against PromptNameFromDisp, NotNameFromDisp or
			 // TakeNameFromDisp, so any int is accepted.
			 set
			   {
				  _NameFromDisp = value;
			   }
		  }
		#endregion
	
		#region IgnoreCondFuncNotFound
		/// Игнорировать отсутствующие функции в условиях отображения.
		public bool IgnoreCondFuncNotFound
		  {
			 get
			   {
				  return _IgnoreCondFuncNotFound;
			   }
			 set
			   {
				  _IgnoreCondFuncNotFound = value;
			   }
		  }
		#endregion
	
		#region QuiteMode
		/// Без звука.
		public bool QuiteMode
		  {
			 get
			   {
				  return _QuiteMode;
			   }
			 set
			   {
				  _QuiteMode = value;
			   }
		  }
		#endregion
		
		#region SharedInfo.ctor
		/// Конструктор.
		public SharedInfo(object Root)
		  {
			// Root is set only here and has no setter, so it stays fixed for the life of this
			// object.
			_Root = Root;
		  }
		#endregion
	
		// Public methods
		#region BeginUpdate()
		/// Начало обновления.
		public virtual void BeginUpdate()
		  {
			 // Every call must be matched by an EndUpdate, otherwise Changed stays suppressed for
			 // good.
			 UpdateInProgress++;
		  }
		#endregion
		
		#region EndUpdate()
		/// Конец обновления.
		public virtual void EndUpdate()
		  {
			 // Updates nest: after two BeginUpdate calls, the first EndUpdate takes the counter
			 // from 2 to 1 and stays silent, and only the second one raises Changed.
			 UpdateInProgress--;
			 if ( (UpdateInProgress <= 0) )
			   {
				  // An extra EndUpdate call would push the counter below zero. Clamping it back to
				  // 0 keeps the next BeginUpdate able to suppress notices again.
				  UpdateInProgress = 0;
				  // Changed is raised when the outermost update closes, even if Modified was never
				  // set during it, so handlers must not treat it as proof of an edit.
				  if ( (Changed != null) )
					 Changed();
			   }
		  }
		#endregion
	
		// Private declarations
		#region _Root
		/// Разработка D4.
		object _Root;
		#endregion
		#region _NameFromDisp
		/// Режим присвоения имён.
		int _NameFromDisp;
		#endregion
		#region _IgnoreCondFuncNotFound
		/// Игнорировать отсутствующие функции в условиях отображения.
		bool _IgnoreCondFuncNotFound;
		#endregion
		#region _Modified
		/// Разработка D4 была изменена.
		bool _Modified;
		#endregion
		#region _QuiteMode
		/// Без звука.
		bool _QuiteMode;
		#endregion
	
		// Protected fields
		#region UpdateInProgress
		/// Счётчик активных операций обновления.
		protected int UpdateInProgress = 0;
		#endregion
	}
}
#endregion
