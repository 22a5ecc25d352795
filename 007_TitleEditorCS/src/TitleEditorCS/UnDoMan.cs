using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TitleEditorCS
{
    /// <summary>
    /// Планировщик бэквадра и форвардквадра, режим перебора состояния объекта с возможными переходами вверх и вниз 
    /// </summary>
    public class UnDoMan
    {
        protected IUnDoManClient client;

        protected bool whileNavigate;

        protected object stateCurrent;

        protected LimitedStack stackBackward;
        protected Stack stackForward;

        protected bool skipModification;

        protected const int idleMaxCnt = 5;
        protected int idleCnt;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="client">Объект редактирования, реализующий интерфейс <see cref="IUnDoManClient">IUnDoManClient</see></param>
        /// <param name="stackCapacity">Размер планировщика (кол-во шагов вперёд и назад для бэквадра), рекомендуется не больше 32</param>
        public UnDoMan(IUnDoManClient client, int stackCapacity)
        {
            SetSize(stackCapacity);
            this.client = client;
            Application.Idle += new EventHandler(OnIdle);
        }

        /// <summary>
        /// Снимает обработчик Application.Idle, когда объект редактирования закрывается
        /// </summary>
        public void Dispose()
        {
            Application.Idle -= new EventHandler(OnIdle);
        }

        /// <summary>
        /// Откат состояния объекта назад
        /// </summary>
        public void Backward()
        {
            object stateNext = stateCurrent;
            do
            {
                if (stackBackward.Count == 0)
                    return;

                stackForward.Push(stateCurrent);
                stateCurrent = stackBackward.Pop();
                whileNavigate = true;
                client.State = stateCurrent;
            }
            while(!client.IsDraft(stateCurrent, stateNext));
        }
        /// <summary>
        /// Можно ли откатить состояние объекта назад
        /// </summary>
        /// <returns>True - можно</returns>
        public bool CanBackward()
        {
            if(stateCurrent == null)
                return false;

            foreach (object state in stackBackward)
            {
                if(client.IsDraft(stateCurrent, state))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Откат состояния объекта вперёд
        /// </summary>
        public void Forward()
        {
            object stateNext = stateCurrent;
            do
            {
                if (stackForward.Count == 0)
                    return;

                stackBackward.Push(stateCurrent);
                stateCurrent = stackForward.Pop();
                whileNavigate = true;
                client.MoveForward = true;
                client.State = stateCurrent;
            }
            while(!client.IsDraft(stateCurrent, stateNext));
        }
        /// <summary>
        /// Можно ли откатить состояние объекта вперёд
        /// </summary>
        /// <returns>True - можно</returns>
        public bool CanForward()
        {
            if (stateCurrent == null)
                return false;

            foreach (object state in stackForward)
            {
                if (client.IsDraft(stateCurrent, state))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Сбросить и очистить все состояния
        /// </summary>
        public void Reset()
        {
            stackBackward.Clear();
            stackForward.Clear();
            stateCurrent = null;
            client.Draft = false;
        }
        /// <summary>
        /// Задать максимальное количество созраняемых состояний
        /// </summary>
        /// <param name="stackCapacity">Максимальное количество состояний</param>
        public void SetSize(int stackCapacity)
        {
            stackBackward = new LimitedStack(stackCapacity);
            stackForward = new Stack(32);
        }

        protected void OnIdle(object sender, EventArgs e)
        {
            if(whileNavigate)
            {
                whileNavigate = false;
                return;
            }
            if(skipModification)
                return;

            try
            {
                if(stateCurrent == null)
                    stateCurrent = client.State;
                else
                {
                    if(--idleCnt <= 0)
                    {
                        idleCnt = idleMaxCnt;
                        object state = client.State;
                        if(state != null && !client.IsEqual(state, stateCurrent))
                        {
                            if(client.IsDraft(state, stateCurrent))
                            {
                                client.Draft = true;
                                stackForward.Clear();
                            }
                            stackBackward.Push(stateCurrent);
                            stateCurrent = state;
                        }
                        
                    }
                }
            }
            catch{}
        }

        /// <summary>
        /// Начать блок операций, изменяющих состояние объекта, системой при этом не регистрируемый
        /// </summary>
        public void BeginModification()
        {
            skipModification = true;
        }
        /// <summary>
        /// Закончить блок операций, изменяющих состояние объекта
        /// </summary>
        public void EndModification()
        {
            skipModification = false;
            idleCnt = 0;
        }

        public void FixState()
        {
            stateCurrent = null;
        }
    }
}
